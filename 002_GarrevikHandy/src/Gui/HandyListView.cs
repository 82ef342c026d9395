/*
 * Shows records, each a Hashtable keyed by column ID, as list items, and maps every ListViewItem
 * back to its record so the selection can return it. Columns must be HandyListViewColumnHeader
 * objects. A column of Type "IMAGE" loads a bitmap and sets the item's icon; any other column
 * supplies the item text first and then subitems, in column order. Icons go into the image lists
 * owned by HandyFrame, so every list view adds to the same pair.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// расширенный контрол ListView. сконфигурирован на размещения
    /// перечия записей
    /// </summary>
    public class HandyListView : ListView
    {
        ImageList largeImgList;
        ImageList smallImgList;

        /// <summary>
        /// Keys are ListViewItem objects and values the record tables given to AddItem; Items and
        /// model must always change together, or SelectedValue and RefreshList lose records.
        /// </summary>
        Hashtable model = new Hashtable(); // ListViewItem - Hashtable столбцов

        public HandyListView()
            : base()
        {
            // Both are the shared lists from HandyFrame, so an image added by one HandyListView is
            // present in all of them.
            this.largeImgList = HandyFrame.getInstance().LargeImageList;
            this.smallImgList = HandyFrame.getInstance().SmallImageList;

            this.LargeImageList = largeImgList;
            this.SmallImageList = smallImgList;
        }

        public void AddItem(Hashtable ht)
        {
            ListViewItem item = new ListViewItem();

            bool first = true;
            string cellValue, cellType;
            foreach (HandyListViewColumnHeader column in this.Columns)
            {
                // A record without this column's key gives null; in an IMAGE column the StartsWith
                // call below then throws.
                cellValue = (string)ht[column.ID];
                cellType = column.Type;
                switch (cellType)
                {
                    case "IMAGE":
                        // By default a value "ok" becomes "images.ok.png"; a value that starts
                        // with "resources:" is used unchanged.
                        string imageName = "images." + cellValue + ".png";
                        if (cellValue.StartsWith("resources:"))
                        {
                            imageName = cellValue;
                        }
                        // есть строчка данных в Hashtable по имени стобца Refs
                        if (column.Refs != null)
                        {
                            Thesaurus.ThesaurusManager thesaurus = Thesaurus.ThesaurusManager.getInstance();
                            // The record's value under the Refs column, followed by ":*[ID=", the
                            // cell value and "]", forms the topic query; a found topic's IMAGE
                            // entry overrides the name chosen above.
                            Thesaurus.Topic topic = thesaurus.getTopic((String)ht[column.Refs] + ":*[ID=" + cellValue + "]");
                            if (topic != null)
                            {
                                // картинка из отдельного инфо-блока
                                imageName = (String)topic.getItem("IMAGE");
                            }
                        }
                        Bitmap image = ImageLoader.LoadBitmap(imageName);
                        if (image == null)
                        {
                            // When the bitmap cannot be loaded, the loop moves to the next column
                            // and the item keeps no icon from this column.
                            continue;
                        }
                        // The bitmap is added to both lists at once, so while images are added
                        // only here the two lists have equal counts and one index fits both.
                        this.largeImgList.Images.Add(image);
                        this.smallImgList.Images.Add(image);
                        // The newest image is last, so its index is Count minus 1; with several
                        // IMAGE columns, the last one loaded sets the icon.
                        item.ImageIndex = largeImgList.Images.Count - 1;
                        break;
                    default:
                        // The first non-image column becomes the item text and each later one a
                        // subitem.
                        if (first)
                        {
                            item.Text = cellValue;
                            first = false;
                        }
                        else
                        {
                            item.SubItems.Add(cellValue);
                        }
                        break;
                }
            }
            this.Items.Add(item);
            this.model[item] = ht;
        }

        /// <summary>
        /// Unlike AddItem, this loads no image: IMAGE columns are skipped, and RefreshList keeps
        /// the old item's ImageIndex.
        /// </summary>
        private ListViewItem CreateItem(Hashtable ht)
        {
            ListViewItem item = new ListViewItem();

            bool first = true;
            string cellValue;
            foreach (HandyListViewColumnHeader column in this.Columns)
            {
                if (column.Type == "IMAGE")
                {
                    continue;
                }
                cellValue = (string)ht[column.ID];
                if (first)
                {
                    item.Text = cellValue;
                    first = false;
                }
                else
                {
                    item.SubItems.Add(cellValue);
                }
            }
            return item;
        }

        public void RefreshList()
        {
            // Items are copied first because the loop replaces entries in the live collection.
            ArrayList items = new ArrayList(this.Items);
            // The old map is kept for lookups while model is refilled, because the rebuilt items
            // become the new keys.
            Hashtable oldModel = (Hashtable)this.model.Clone();
            this.model.Clear();
            Hashtable ht;
            ListViewItem newItem;
            int index;
            foreach (ListViewItem viewItem in items)
            {
                ht = (Hashtable)oldModel[viewItem];
                newItem = CreateItem(ht);
                index = this.Items.IndexOf(viewItem);
                this.Items.RemoveAt(index);
                // Inserting at the same index keeps the order; the rebuilt item keeps the icon.
                newItem.ImageIndex = viewItem.ImageIndex;
                this.Items.Insert(index, newItem);
                this.model[newItem] = ht;
            }
        }

        public Hashtable SelectedValue()
        {
            if (this.SelectedIndices.Count == 0)
            {
                return null;
            }
            // Only the first selected index is used when several items are selected.
            int index = this.SelectedIndices[0];
            ListViewItem cur = this.Items[index];
            if (cur == null)
            {
                return null;
            }
            return (Hashtable)this.model[cur];
        }

        public void Clear()
        {
            this.Items.Clear();
            // Clearing both keeps the map from holding items that are no longer shown; images stay
            // in the shared lists.
            this.model.Clear();
        }

        /// <summary>
        /// Returns the live map itself, so changes made by callers also affect SelectedValue and
        /// RefreshList.
        /// </summary>
        public Hashtable Model
        {
            get
            {
                return model;
            }
        }
    }
}
