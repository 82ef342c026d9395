/*
 * A drop-down button control: it draws its Text followed by a small filled downward triangle, and
 * pressing and releasing inside that area pops up a context menu. The menu is built by AddItem
 * from hashtables, Topic contents or plain strings, and menuitem2ht maps every MenuItem, child
 * items included, back to its source hashtable. Choosing an item (menuItem_Click), SelectItem and
 * the SelectedIndex setter all store that hashtable in selectedItem and copy its text into Text
 * and currentTitleText, which a plain mouse release restores. Items must be added before
 * SelectItem or SelectedIndex can find anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Garrevik.Handy.Gui 
{
	public class HandyButtonBox : Control
    {
		public event EventHandler ItemActivate;
		public const int LEFT = 0;
		public const int CENTER = 1;
		public const int RIGHT = 2;

		private int align = LEFT;
		private string currentTitleText;
		private string clickTitleText;
		private ContextMenu contextMenu;
		private Font textFont = HandyThemeConstants.BUTTONBOX_BOLD_FONT;
		private bool isMouseDown = false;			
		/// <summary>
		/// Maps each MenuItem created by MakeItem to the hashtable it was built from; SelectItem
		/// and SelectedIndex read it back.
		/// </summary>
		private Hashtable menuitem2ht = new Hashtable();
		private int ipadx = GuiBuilder.FitCoordinate(4); //отступ текста слева
		private int rightInset = GuiBuilder.FitCoordinate(2);
		private int ipady = GuiBuilder.FitCoordinate(1); //отступ текста сверху
		private int textIconPad = GuiBuilder.FitCoordinate(3);
		private int trianglewidth = GuiBuilder.FitCoordinate(6);
		/// <summary>
		/// Null until an item is chosen by click, SelectItem or SelectedIndex.
		/// </summary>
		private Hashtable selectedItem = null;
		public HandyButtonBox()
		{
			InitializeComponent();
		}

		private void InitializeComponent() 
		{
			contextMenu = new ContextMenu();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			Rectangle allRect = new Rectangle(0,0,Width,Height);
			//Закрасить весь прямоугольник цветом фона 
			graphics.FillRectangle(new SolidBrush(Parent.BackColor), allRect);
			// The text is measured again on each paint, so the border rectangle and the triangle
			// follow the current Text.
			Size stringSize = MeasureString(this.Text, textFont );		
			Rectangle borderRect = getBorderRectangle(stringSize);
			//вычислить к-цы для вершин треугольника (к-цы вершин задают направление оси OY вниз)
			int xtriang = borderRect.X + ipadx + stringSize.Width + textIconPad;  
			int ytriang = stringSize.Height - GuiBuilder.FitCoordinate(5) /*пиксель отступ от низа*/;
			Point[] points = {
								 new Point(xtriang,ytriang), 
								 new Point(xtriang + trianglewidth, ytriang), 
								 new Point(xtriang + trianglewidth / 2, ytriang + trianglewidth / 2)
							 };
			//для нажатой кнопки
			if(isMouseDown)
			{
				// The highlight and frame are drawn only between a press inside the border
				// rectangle and the matching release.
				graphics.FillRectangle(new SolidBrush(SystemColors.Info), borderRect);
				graphics.DrawRectangle(new Pen(Parent.ForeColor),borderRect);
			}
			//Начало Отрисовка текста
			int xtextpos = borderRect.X + ipadx;
			graphics.DrawString(Text, textFont, new SolidBrush(Color.Black), xtextpos, ipady);
			//Конец Отрисовка текста

			graphics.DrawPolygon(new Pen(Color.Black), points);
			graphics.FillPolygon(new SolidBrush(Color.Black), points);
		}
		private Rectangle getBorderRectangle(Size stringSize)
		{					
			// The width covers the left text pad, the text, the gap, the triangle and the right
			// inset; the height is one scaled pixel less than the control.
			Rectangle borderRect = new Rectangle( 0, 0, ipadx + stringSize.Width + textIconPad + trianglewidth + rightInset, Height - GuiBuilder.FitCoordinate(1));	
			// Only RIGHT moves the rectangle; CENTER and any other value leave it at X = 0.
			if (align == RIGHT)
			{
				// Math.Max keeps the rectangle at the left edge when the control is narrower than
				// the text and triangle.
				borderRect.X = Math.Max(0, Width - borderRect.Width - GuiBuilder.FitCoordinate(3));
			}
			return borderRect;
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//empty method
			//нельзя удалять его переопределение так как прорисовка задника формы 
			//в методе OnPaint вызывается неверно
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{						
			Size stringSize = MeasureString(this.Text, textFont );		
			Rectangle borderRect = getBorderRectangle(stringSize);
			// Clicks outside the drawn text-and-triangle area are ignored, so an empty part of a
			// wide control does not react.
			if (!borderRect.Contains(e.X, e.Y))
			{	
				return;
			}
			
			BackColor = Parent.BackColor;
			isMouseDown = true;						
			Refresh();			
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{			
			Size stringSize = MeasureString(this.Text, textFont );		
			Rectangle borderRect = getBorderRectangle(stringSize);
			// A release outside the rectangle returns early and leaves isMouseDown set, so a press
			// remains pending until a later release inside.
			if (!borderRect.Contains(e.X, e.Y))
			{	
				return;
			}
			if(isMouseDown)
			{
				this.Text = clickTitleText;
				isMouseDown = false;
				Refresh();
				// The menu opens at the bottom-left corner of the border rectangle, just under the
				// text.
				contextMenu.Show(this, new Point(borderRect.Left, borderRect.Bottom));
			}
			else
			{
				this.Text = currentTitleText;
				Refresh();
			}			
		}

		private void menuItem_Click(object sender, EventArgs e)
		{
			MenuItem source = (MenuItem)sender;
			selectedItem = (Hashtable)menuitem2ht[source];
			// Top-level and child items both arrive here; currentTitleText is updated too, so a
			// later release without a press keeps the chosen text.
			this.Text = currentTitleText = source.Text;
			Refresh();
			if(ItemActivate != null)
				ItemActivate(this, EventArgs.Empty);
		}

		private Size MeasureString(string text, Font font )
		{
			// A temporary bitmap supplies a Graphics object, so text can be measured outside a
			// paint event; the float size is truncated, e.g. 50.7 becomes 50.
			using( Bitmap tempBitmap = new Bitmap( 100, 100 ) )
			using( Graphics graphics = Graphics.FromImage( tempBitmap ) )
			{
				SizeF stringSizeF = graphics.MeasureString( text, font );
				return new Size((int)stringSizeF.Width, (int)stringSizeF.Height);
			}
		}
	
		private MenuItem MakeItem(Hashtable ht)
		{
			MenuItem item = new MenuItem();
			item.Click += new EventHandler(menuItem_Click);
			item.Text = (string)ht["VALUE"];
			menuitem2ht[item] = ht;
			return item;
		}

		/// <summary>
		/// An object of any type other than Hashtable, Topic or string yields null.
		/// </summary>
		private Hashtable parseObject(object o)
		{
			Hashtable ht = null;
			if(o is Hashtable)
			{
				ht = (Hashtable)o;
			}
			else if(o is Garrevik.Handy.Thesaurus.Topic)
			{
				Garrevik.Handy.Thesaurus.Topic t = (Garrevik.Handy.Thesaurus.Topic)o;
				ht = t.getContent();
			}
			else if(o is String)
			{
				ht = new Hashtable();
				ht["VALUE"] = (string)o;
				// The ID is the current number of top-level items, e.g. the third top-level string
				// gets "2"; a string child is parsed before its parent is added, so it gets the
				// index its parent is about to take.
				ht["ID"] = contextMenu.MenuItems.Count.ToString();
			}
			return ht;
		}
		
		public void AddItem(object o)
		{
			Hashtable ht = parseObject(o);
			MenuItem itemnode = MakeItem(ht);
			// Only one level of CHILDREN is read; a child's own CHILDREN are not turned into
			// submenus.
			ArrayList al = (ArrayList)ht["CHILDREN"];
			if(al != null)
			{
				foreach(object child in al)
				{
					Hashtable table = parseObject(child);
					MenuItem childitemnode = MakeItem(table);
					itemnode.MenuItems.Add(childitemnode);
				}
			}						
			contextMenu.MenuItems.Add(itemnode);
		}

		public string ClickText 
		{
			set
			{
				clickTitleText = value;
			}
		}

		public Hashtable SelectedValue()
		{
			return selectedItem;
		}

		public void SelectItem(string value)
		{																	
			// Matches by displayed text across all mapped items, children included; if several
			// share the text, the one found first in Hashtable order wins, and no match changes
			// nothing.
			foreach(MenuItem menu in menuitem2ht.Keys)
			{
				if(value.Equals(menu.Text)) 
				{	
					this.Text = value;
					this.currentTitleText = this.Text;				
					selectedItem = (Hashtable)menuitem2ht[menu];
					Refresh();
					break;
				}
			}
		}

		public int SelectedIndex
		{
			get
			{
				int ret = 0;
				Menu.MenuItemCollection collMenu = contextMenu.MenuItems;
				// Only top-level items are compared, by hashtable reference; the result is 0 when
				// nothing matches and the last match when several do.
				for(int iIndex=0; iIndex < collMenu.Count; iIndex++)
				{
					MenuItem item = (MenuItem) collMenu[iIndex];
					Hashtable ht = (Hashtable)menuitem2ht[item];
					if(ht.Equals(selectedItem))
					{
						ret = iIndex;
					}
				}
				return ret;
			}
			set
			{
				Menu.MenuItemCollection collMenu = contextMenu.MenuItems;
				// An index at or beyond Count falls back to 0, e.g. 5 with three items selects the
				// first item.
				if(value >= collMenu.Count)
				{
					value = 0;
				}
				MenuItem item = collMenu[value];
				selectedItem = (Hashtable)menuitem2ht[item];
				this.Text = (string)(selectedItem["VALUE"]);
				this.currentTitleText = this.Text;
				Refresh();		
			}
		}
			
		public int Align 
		{
			set
			{
				align = value;
			}
		}

		/// <summary>
		/// Text, currentTitleText and selectedItem are left as they were.
		/// </summary>
		public void Clear()
		{
			contextMenu.MenuItems.Clear();
			menuitem2ht.Clear();
		}
	}
}
