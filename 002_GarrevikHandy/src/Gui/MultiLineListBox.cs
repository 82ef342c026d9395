/*
 * A list control whose rows are built from Hashtables or thesaurus Topic content, one value per
 * defined column, turned into strings or bitmaps by ProcessValue. Each row is a ListItem; the
 * model table maps it back to its source Hashtable for SelectedValue. OnPaint lays out column
 * widths through ListItem.Invalidate, then draws striped, scroll-offset rows into an off-screen
 * bitmap and copies it to the screen. A column with format Last ends a visual line, so one row can
 * span several lines. Mouse clicks select rows and raise ItemSelect or ItemActivate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garrevik.Handy.Thesaurus;

namespace Garrevik.Handy.Gui {
	/**
	 * GUI component that displays multi-column multi-line list.
	 */
	public class MultiLineListBox : Control {
		public MultiLineListBox() {
			Init();
		}

		/// <summary>
		/// Called from the constructor, so every collection and the scroll bar exist before any
		/// item is added or painted.
		/// </summary>
		protected void Init() {
			vScrollBar = new VScrollBar();
			Controls.Add(vScrollBar);
						
			// -1 means no selection; SelectedValue returns null for it.
			selectedIndex = -1;
				
			items = new ArrayList();
			columns = new ArrayList();
			model = new Hashtable();
				
			listX = 0;
			listY = 0;

			vScrollBar.Location =  new Point(0,0);
			// Placeholder range; OnPaint sets the real Maximum once the rows are taller than the
			// control.
			vScrollBar.Maximum = 1;
			vScrollBar.Minimum = 0;
			vScrollBar.Value = 0;
			vScrollBar.Visible = false;
				
			Size vsSize = new Size(13, 54);
			
			// Only the width is scaled; OnPaint replaces the height with the control's height.
			vsSize.Width = GuiBuilder.FitCoordinate(vsSize.Width);
				
			vScrollBar.Size = vsSize;
				
			vScrollBar.ValueChanged += vScrollBar_ValueChanged;
				
			Font = HandyThemeConstants.TABLE_FONT;
		}
				
		public int SelectedIndex {
			get {
				return  selectedIndex;
			}
			// The setter only stores the value and repaints; it raises neither ItemSelect nor
			// ItemActivate.
			set {
				selectedIndex = value;
				Invalidate();
			}
		} 
			
		/**
		 * Adds an item to the list.
		 */
		public void AddItem(Object o){
			// Objects that are neither Hashtable nor Topic are ignored.
			if(o is Hashtable){
				AddItem((Hashtable)o);
				return;
			}
			if(o is Topic) {
				AddItem((Topic)o);
			}
		}
			
		private void AddItem (Topic t){
			Hashtable content = t.getContent();	
			AddItem(content);
		}
				
		/// <summary>
		/// Values are read only for the columns defined at this moment, so all columns should be
		/// added before items. A key missing from the table yields null, which ProcessValue turns
		/// into "" for text columns or no image for IMAGE columns.
		/// </summary>
		private void AddItem (Hashtable ht){
			ListItem litem = new ListItem();
				
			foreach (Column col in columns){
				String colId = col.ID;
				String str = (String)ht[colId];
				Object value = ProcessValue(str, col);
				litem.Add(value, colId);
			}
				
			items.Add(litem);
				
			// The source table is stored per row so SelectedValue can return it rather than the
			// converted cell values.
			model[litem] = ht;
				
			// The row shares this control's own columns list and is marked changed, so the next
			// paint measures it.
			litem.SetColumns(columns);
		}
				
		/**
		 * Gets the model selected.
		 */
		public Hashtable SelectedValue() {
			if(selectedIndex == -1) {
				return null;
			}
			ListItem litem = (ListItem)items[selectedIndex];
			if(litem == null) {
				return null;
			}
				
			// Returns the same Hashtable that was passed to AddItem, or the Topic's content table.
			return (Hashtable)model[litem];
		}	
				
		/**
		 * Resolves model type and returns object to insert into certain cell.
		 *
		 * @param s what is resolved
		 * @param type model type
		 * @return object to insert into certain cell
		 */	
		private Object ProcessValue(String s, Column column){
			// IMAGE example: s "ok" with no Refs loads "images.ok.png"; with Refs "status" and s
			// "1", the topic "status:*[ID=1]" supplies the image path in its IMAGE item, and a
			// missing topic gives no image. For text columns with Refs, the topic's VALUE replaces
			// s, and s is kept if no topic matches.
			String type = column.Type;
			if ("IMAGE".Equals(type)){
				if(s == null){
					return null;
				}
				String pathPng = "images." + s + ".png";
				if(s.StartsWith("resources:")) {
					pathPng = s;
				}
				if(column.Refs != null){
					ThesaurusManager tm = ThesaurusManager.getInstance();
					Topic t = tm.getTopic(column.Refs + ":*[ID=" + s + "]");
					if(t != null){
						pathPng =(String) t.getItem("IMAGE");
					} else {
						return null;
					}
				}
				return ImageLoader.LoadBitmap(pathPng);
			}
				
			if(column.Refs != null){
				ThesaurusManager tm = ThesaurusManager.getInstance();
				Topic t = tm.getTopic(column.Refs + ":*[ID=" + s + "]");
				if(t != null){
					s = (String)t.getItem("VALUE");
				}
			}
			if(s != null)
				return s;
			return "";
		}
				
		/**
		 * Clears list.
		 */
		public void Clear() {
			// Columns are kept, so the list can be refilled with the same layout.
			selectedIndex = -1;
				
			listX = 0;
			listY = 0;
				
			vScrollBar.Value = 0;
				
			items.Clear();
			model.Clear();
		}
		
		/// <summary>
		/// While true, OnPaint returns without drawing; EndUpdate only clears the flag, and the
		/// list is redrawn at the next paint.
		/// </summary>
		private bool updating = false;
		public void BeginUpdate() {
			updating = true;
		}
		public void EndUpdate() {
			updating = false;
		}
				
		public int Count() {
			return items.Count;
		}
				
		/// <summary>
		/// Pixels of this color in image cells are drawn transparent through a color key in
		/// ListItem.Paint.
		/// </summary>
		private Color transparentColor = Color.Pink;
		public Color TransparentColor {
			set {
				transparentColor = value;
			}

			get {
				return transparentColor;
			}
		}
				
		protected override void OnPaint(PaintEventArgs e) {			
			if(updating) {
				return;
			}
				
			// The scroll bar is re-placed along the right edge on every paint, so resizing needs
			// no separate handler.
			vScrollBar.Height = Height;
			vScrollBar.Left = Width - vScrollBar.Width;
				
			// All drawing goes into an off-screen bitmap that is copied to the screen in one
			// DrawImage call.
			CreateMemoryBitmap();
			CreateGdiObjects();
				
			// fill background
			graphics.Clear(BackColor);
				
			// listY is the negative scroll offset, so rows scrolled out of view start above zero.
			int xpad = listX + ipadx;
			int ypad = listY + ipady;
				
			int totalheight = 0;
				
			// With unscaled values, Width 200, scroll bar 13 and ipadx 10 give 200 - 13 - 20 =
			// 167.
			int listWidth = Width-vScrollBar.Width-2*ipadx;
				
			// calculate the list items
			foreach (ListItem lst in items) {
				// Each row re-measures only if its content changed or the width differs from its
				// last layout.
				lst.Invalidate(graphics, Font, listWidth);
				totalheight += lst.Height + rowDist;
			}
				
			// Example: rows totalling 600 in a 200-high control give Maximum 600, LargeChange 200
			// and, with 10 items, SmallChange 60.
			if(totalheight > Height) {
				vScrollBar.Maximum = totalheight;
				vScrollBar.LargeChange = Height;
				vScrollBar.SmallChange = totalheight / items.Count;
				vScrollBar.Visible=true;
			} else {
				vScrollBar.Visible = false;
			}
				
			int halfRowDist = rowDist/2;
				
			// actually draw each item
				
			// stripeline support; toggles on every item
			bool stripeline = true;
				
			for (int i=0; i<items.Count; ++i) {
				ListItem item = (ListItem)items[i];
				int ih = item.Height + rowDist;
				// Rows wholly above the top are skipped but still flip the stripe, so stripes stay
				// tied to row parity when scrolling.
				if(-ypad > ih) {
					ypad += ih;
					stripeline = !stripeline;
					continue;
				}
				int selectipad = ypad;
				int selectih = ih;
				// The first row's background is extended upward by ipady so the top padding is
				// filled too.
				if(i == 0){
					selectipad = ypad = ypad - ipady;
					selectih = ih = ih + ipady;
				}
				// The selected row gets the caption colors; other rows alternate, starting with a
				// Lavender stripe on row 0.
				SolidBrush brush = brushFore;
				if(i == selectedIndex) {
					graphics.FillRectangle(brushSelectedBg, 0, selectipad, Width, selectih);
					brush = brushSelected;
				} else if(stripeline) {
					graphics.FillRectangle(brushRow, 0, selectipad, Width, selectih);
				}
				// Half of rowDist above and half below the text add up to the same row height plus
				// rowDist used when skipping rows and in OnMouseDown.
				ypad += halfRowDist;
					
				// item.paint will return the item's height (in other words,
				// its the bottom y-cood that we need to increment ypad by
				ih = item.Paint(graphics, brush, Font, xpad, ypad, transparentColor);
				ypad += ih;
					
				// Rows below the visible area are not drawn.
				if(ypad > Height) {
					break;
				}
					
				ypad += halfRowDist;
				stripeline = !stripeline;
			}
				
			graphics.DrawRectangle(penFrame, 0, 0, Width - 1, Height - 1);
				
			e.Graphics.DrawImage(bmp, 0, 0);
		}
				
		/// <summary>
		/// Left empty because OnPaint clears the whole bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e){}
			
		/// <summary>
		/// Accumulates row bottoms (height plus rowDist) shifted by listY. Example: row heights 20,
		/// rowDist 6, listY 0, click at Y 30: row 0 ends at 26, row 1 at 52, so row 1 is hit.
		/// Clicks below the last row change nothing. The selection changes for any button, but
		/// events fire only for the left button: ItemActivate when the row was already selected,
		/// ItemSelect otherwise.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			int yseeker = 0;
				
			// loop thru the items to find out what one we clicked on
			for (int i = 0; i < items.Count; i++) {
				ListItem item = (ListItem)items[i];
				yseeker += item.Height+rowDist;
				if (e.Y < (yseeker+listY)) {
					int old = selectedIndex;
					// we clicked on this one
					selectedIndex = i;
						
					if(old == i){
						if(ItemActivate != null)
							if(e.Button == MouseButtons.Left && i == selectedIndex){
								ItemActivate(this,  EventArgs.Empty);
							}
					} else if(ItemSelect != null){
						if(e.Button == MouseButtons.Left){
							ItemSelect(this,EventArgs.Empty);
						}
					}
					
					// cause repaint so selected item gets hilighted
					Invalidate();
					
					break;
				}
			}
		}
				
		private void CreateMemoryBitmap() {
			// Recreated only when the size changes; the old Graphics and Bitmap are disposed
			// first.
			if(bmp == null || bmp.Width != Width || bmp.Height != Height) {
				if(bmp != null) {
					graphics.Dispose();
					bmp.Dispose();
				}
				bmp = new Bitmap(Width, Height);
				graphics = Graphics.FromImage(bmp);
			}
		}
				
		/// <summary>
		/// Brushes and pens are created once and reused across paints.
		/// </summary>
		private void CreateGdiObjects() {
			// only instantiate things if they arent there because we
			// are expensive.
				
			// create brush object for rectangle frame
			if (brushFrame == null) {
				brushFrame = new SolidBrush(SystemColors.WindowFrame);
			}
			if (penFrame == null) {
				penFrame = new Pen(SystemColors.WindowFrame);
			}
				
			// Rebuilt whenever ForeColor has changed since the last paint.
			if (brushFore == null || brushFore.Color != ForeColor) {
				brushFore = new SolidBrush(ForeColor);
			}
			// create brush for disabled items
			if (brushDisabled == null) {
				brushDisabled = new SolidBrush(SystemColors.GrayText);
			}
			if (brushSelectedBg == null) {
				brushSelectedBg = new SolidBrush(SystemColors.ActiveCaption);
			}
			if (brushSelected == null) {
				brushSelected = new SolidBrush(SystemColors.ActiveCaptionText);
			}
			if(brushRow == null) {
				brushRow = new SolidBrush(Color.Lavender);
			}
		}
				
		private void vScrollBar_ValueChanged(Object sender, EventArgs e) {
			// Negating the value moves the content up as the thumb moves down.
			listY = -vScrollBar.Value;
			Invalidate();
		}

		/**
		 * Adds a column to the list.
		 */
		public void AddColumn(Column column) {
			// The order of adding gives the left-to-right cell order and where lines break.
			columns.Add(column);
		}

		/**
		 * Gets the column with the given id or null if there is none.
		 */
		public Column GetColumn(String id) {
			foreach (Column col in columns) {
				// Both operands are strings, so == compares their text; the first match wins.
				if (col.ID == id) {
					return col;
				}
			}
			return null;
		}
				
		private int selectedIndex;
		private int listX;
		private int listY;
		/// <summary>
		/// The spacings are scaled with FitCoordinate: rowDist separates rows, and ipadx and ipady
		/// are the inner padding.
		/// </summary>
		private int rowDist = GuiBuilder.FitCoordinate(6);
		private int ipadx = GuiBuilder.FitCoordinate(10);
		private int ipady = GuiBuilder.FitCoordinate(4);
		public event EventHandler ItemActivate;
		public event EventHandler ItemSelect;
		private VScrollBar vScrollBar;
		private Bitmap bmp;
		private Graphics graphics;
		private SolidBrush brushFore;
		private SolidBrush brushDisabled;
		private SolidBrush brushFrame;
		private SolidBrush brushSelectedBg;
		private SolidBrush brushSelected;
		private SolidBrush brushRow;
			
		private Pen penFrame;
			
		// store the list items 
		private ArrayList items;
		private ArrayList columns;
		private Hashtable model;

		/// <summary>
		/// Summary description for Column.
		/// </summary>
		public class Column {
			/// <summary>
			/// A fixed-width column; its width is taken off the space left for Fill and Last
			/// columns.
			/// </summary>
			public  Column(int width){
				this.width = width;
				this.format = ColumnFormat.Value;
			}
				
			/// <summary>
			/// Width stays 0 until ListItem.Invalidate assigns one to Fill or Last columns.
			/// </summary>
			public  Column(ColumnFormat format){
				this.format = format;
			}
				
			public ColumnFormat GetFormat (){
				return format;
			}
						
			/**
			 * Sets the column width.
			 *
			 * @param width
			 */
			internal void SetWidth (int width){
				// Widths live on the shared Column objects, so every row sees the most recent
				// layout.
				this.width = width;
			}
				
			public int Width {
				get {
					return width;
				}
			}
				
			public String ID {
				get {
					return id;
				}
				 set {
					id = value;
				}
			} 
			
			public String Type {
				get {
					return type;
				}
				 set {
					type = value;
				}
			} 
			
			public  Align HorizontalAlign {
				get {
					return halign;
				}
				 set {
					halign = value;
				}
			} 
				
			public String Refs {
				get {
					return refs;
				}
				 set {
					refs = value;
				}
			}
				
			private int width;
			private ColumnFormat format;
			private String id;
			/// <summary>
			/// Only "IMAGE" is handled specially by ProcessValue; anything else is text.
			/// </summary>
			private String type = "TEXT";
			/// <summary>
			/// Topic path prefix for lookups by ID in ProcessValue.
			/// </summary>
			private String refs = null;
			private Align halign = Align.Center;
				
			public enum Align {Left, Center, Right};
			public enum ColumnFormat {Value, Fill, Last};
		}
				
		/**
		 * Summary description for ListItem.
		 */
		public class ListItem {
			public  ListItem(){
				changed = false;
			}
				
			/**
			 * Sets column format to each cell in the  row.
			 */
			public void SetColumns(ArrayList columns){
				this.columns = columns;
				changed = true;
			}
				
			/// <summary>
			/// Cells are keyed by column ID; marking changed forces re-measuring.
			/// </summary>
			public void Add(Object obj, String id){
				this.content[id] = obj;
				changed = true;
			}
				
			public int Height {
				get {
					return height;
				}
			}
				
			/**
			 * Calculates list item height, column widths.
			 *
			 * @param graphics
			 * @param font
			 * @param listWidth
			 */
			public void Invalidate(Graphics graphics, Font font, int listWidth){
				// Example: listWidth 300 with columns Value(100), Fill, Last: the Value column
				// leaves 200, and at Last lastFormat is 2, so Fill and Last each get 100, and the
				// next line starts after Last. Columns after the final Last get the leftover width
				// as it stands.
				if (!changed && listWidth == this.listWidth){
					return;
				}
				if (changed) {
					GetHeight(graphics, font);
				}			
				// this is kinda tricky
				IEnumerator en = columns.GetEnumerator();
				int lastFormat = 0;
				int remainWidth = listWidth;
				int i = 0;
				int xIndex = 0;
				while(en.MoveNext()){
					i++;
					Column column = (Column)en.Current;
					if ( column.GetFormat () == Column.ColumnFormat.Last ){
						lastFormat++;
						remainWidth /= lastFormat;
						SetWidth(xIndex, remainWidth);
						xIndex = i;
						remainWidth = listWidth;
						lastFormat = 0;
					}
					else if (column.GetFormat () == Column.ColumnFormat.Fill ){
						lastFormat++;
					}
					else {
						remainWidth -= column.Width;
					}
				}
				SetWidth (xIndex, remainWidth);
				this.listWidth = listWidth;
				changed = false;
			}
				
			/// <summary>
			/// From index begin, gives width to each Fill column and to the first Last column, then
			/// stops; Value columns keep their width.
			/// </summary>
			private void SetWidth (int begin, int width ){
				int i=-1;
				IEnumerator en = columns.GetEnumerator();
				while(en.MoveNext()){
					i++;
					if (i >= begin){
						Column column = (Column)en.Current;
						if ( column.GetFormat () == Column.ColumnFormat.Last ){
							column.SetWidth (width);
							return;
						}
						if ( column.GetFormat () == Column.ColumnFormat.Fill) {
							column.SetWidth (width);
						}
					}
				}
			}
				
			/**
			 * Draws all cells.
			 *
			 * @param g fhe graphics
			 * @param brush
			 * @param font
			 * @param x the left position in the graphics
			 * @param y the top position in the graphics
			 * @return the height of the drawed row
			 */
			public int Paint (Graphics graphics, SolidBrush brush, Font font, int x, int y, Color transparentColor){
				// Returns the height measured by the last Invalidate, not a newly computed one.
				int rowHeight = height;
				int x0 = x;
					
				int lineIndex = 0;
					
				IEnumerator en = columns.GetEnumerator();
				for (int i = 0; i < columns.Count; i++){
					en.MoveNext();
					Column column = (Column)en.Current;
					Object value = content[column.ID];
					if ( value is String ){
						int colwidth = column.Width;
						String s = (String)value;
						int strwidth = graphics.MeasureString(s, font).ToSize().Width;
						// Narrower text is aligned in its column; wider text is shortened by
						// HandyLabel.GetInscribedStr and drawn at the left edge.
						if (strwidth < colwidth){
							int dx = AlignOffset(column, strwidth);
							graphics.DrawString(s, font, brush, (float)(x+dx), (float)(y));
						} else {
							s = HandyLabel.GetInscribedStr(graphics, font, s, colwidth);
							graphics.DrawString(s, font, brush, (float)(x), (float)(y));
						}
					} else if ( value is Image ){
						Image img = (Image)value;
						Size imgsize = img.Size;
						int dx = AlignOffset(column, imgsize.Width);
						Rectangle imageRect = new Rectangle(	x+dx, y,	imgsize.Width, imgsize.Height);
						using (ImageAttributes attr = new ImageAttributes()) {
							attr.SetColorKey(transparentColor, transparentColor);
							graphics.DrawImage(img, imageRect, 0, 0, imgsize.Width, imgsize.Height, GraphicsUnit.Pixel, attr);
						}
					}
					// Cells with no value still take their column's width.
					x += column.Width;
					if ( column.GetFormat () == Column.ColumnFormat.Last ){
						// A Last column ends the line: y moves down by that line's height and x
						// returns to the row's left edge.
						y += lineHeight[lineIndex++];
						x = x0;
					}
				}
				return rowHeight;
			}
				
			/// <summary>
			/// Example: a 100-wide column and a 60-wide cell give 20 for Center and 40 for Right.
			/// </summary>
			private static int AlignOffset (Column c, int w){
				int aw = c.Width;
				switch (c.HorizontalAlign){
					case Column.Align.Center:
						return (aw-w)/2;
					case Column.Align.Left:
						return 0;
					case Column.Align.Right:
						return aw - w;
				}
				return 0;
			}
				
			/**
			 * Calculates the row height.
			 *
			 * @param graphics
			 * @param font
			 * @return the brow height
			 */
			private int GetHeight(Graphics graphics, Font font){
				// There is one line per Last column plus one; each line is as tall as its tallest
				// cell. Example: Text 14, Image 16, Last 14, Text 14 give lines of 16 and 14, so
				// height is 30.
				int linecount = 1;
				IEnumerator en = columns.GetEnumerator();
				while ( en.MoveNext() ){
					if ( ((Column)en.Current).GetFormat() == Column.ColumnFormat.Last )
						linecount++;
				}
				lineHeight = new int[linecount];
				height = 0;
				int lineIndex = 0;
				int maxHeight = 0;
					
				foreach (Column col in columns) {
					Size s = new Size(0, 0);
						
					Object value = content[col.ID];
					if (value is String) {
						String str = (String)value;
						s = graphics.MeasureString(str, font).ToSize();
					} else if (value is Image) {
						Image img = (Image)value;
						s = img.Size;
					}
						
					if (s.Height > maxHeight) {
						maxHeight = s.Height;
					}
						
					if (col.GetFormat() == Column.ColumnFormat.Last)
					{
						height += maxHeight;
						lineHeight[lineIndex] = maxHeight;
						lineIndex++;
						maxHeight = 0;
					}
				}
					
				height += maxHeight;
				lineHeight[lineIndex] = maxHeight;
					
				return height;
			}

			private ArrayList columns;
			private int height;
			private int[] lineHeight;
			/// <summary>
			/// True after Add or SetColumns; Invalidate then re-measures the height.
			/// </summary>
			private bool changed;
			/// <summary>
			/// Width of the last layout; Invalidate skips work when it is unchanged and nothing
			/// changed.
			/// </summary>
			private int listWidth;
			private Hashtable content = new Hashtable();
		}
	}
}
