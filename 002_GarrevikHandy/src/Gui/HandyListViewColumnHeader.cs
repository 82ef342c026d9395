/*
 * A list column carrying three strings read by HandyListView.AddItem: ID names the record key that
 * supplies the column's cell, Type "IMAGE" makes it an icon column, and Refs names another record
 * key whose value starts the thesaurus lookup for that icon.
 */
using System;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// Столбец расширенного списка. Отличается наличием 
    /// идентификатора, для получения данных и типовой константой
    /// для формирования отроисовки в служебном рисовачном блоке
    /// </summary>
    public class HandyListViewColumnHeader : ColumnHeader
    {
        /// <summary>
        /// All three are null until set; a null Refs skips the thesaurus lookup, and a null ID
        /// makes the record lookup fail.
        /// </summary>
        private String id;
        private String type;
        private String refs;

        public HandyListViewColumnHeader() : base() { }

        public String ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public String Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public String Refs
        {
            get
            {
                return this.refs;
            }
            set
            {
                this.refs = value;
            }
        }

    }
}
