/*
 * Builds a Windows Forms HandyForm from an XML description, walking it once with a forward-only
 * XmlTextReader. The public createContainer overloads set up the reader and call a top-level loop
 * that hands FORM, PANEL, TAB-PANEL, MENU and MENUBAR elements to their builders. Panels and tab
 * pages fill themselves through createControl, which looks up each child tag in the lazily built
 * controlTags table and calls one Create* method per control. Most control builders read the
 * element's attributes, read on to the element's end tag while keeping the last CONSTRAINTS child,
 * then add the control to its container with those constraints and register any ID with the form.
 * Sizes and coordinates are doubled when the screen counts as high resolution.
 */
using System;

namespace Garrevik.Handy.Gui
{
	using System.Drawing;
	using System.IO;
	using System.Collections;
	using System.Windows.Forms;
	using System.Xml;
	using Garrevik.Handy.Text;

	using Garrevik.Handy.Util.Xml;
	using Garrevik.Handy.Util;
	using Garrevik.Handy.Windows.Forms;

	public class GuiBuilder
	{
        /// <summary>
        /// Evaluated once when the class is initialised, so a later change of screen resolution is
        /// not reflected here; CreateToolBar calls IsHiRes() again instead of reading this field.
        /// </summary>
        public static bool IS_HI_RES = IsHiRes();

        public static bool IsHiRes()
        {
            // Low resolution only when both sides are under 480 pixels: 240x320 gives false, while
            // 320x480 gives true because its height is not below 480.
            if (Screen.PrimaryScreen.Bounds.Width < 480 && Screen.PrimaryScreen.Bounds.Height < 480)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Doubles both sides on a high-resolution screen, e.g. 100x20 becomes 200x40, and returns
		/// the size unchanged otherwise.
		/// </summary>
		public static Size FitSize( Size size )
		{
			if( !IS_HI_RES )
				return size;
			return new Size( size.Width*2, size.Height*2 );
		}

		public static int FitCoordinate( int coord )
		{
			if( !IS_HI_RES )
				return coord;
			// A left shift by one is a doubling, e.g. 15 becomes 30.
			return (coord << 1);
		}

		public static Point FitPoint( Point p )
		{
			if( !IS_HI_RES )
				return p;
			return new Point( p.X << 1, p.Y << 1);
		}

		public static Size MeasureString( string text, Font font )
		{
			try
			{
				// A Graphics can only be created from a drawing surface, so a 1x1 bitmap serves as
				// one; this writes to the shared static field that createContainer also assigns
				// and disposes.
				graphics = Graphics.FromImage( new Bitmap( 1, 1 ) );
				// SizeF.ToSize truncates, so a measured width of 40.9 becomes 40.
				Size sz = graphics.MeasureString( text, font ).ToSize();
				graphics.Dispose();
			
				return sz;
			}
			catch( Exception e )
			{
				throw e;
			}
		}

		/// <summary>
		/// In this class the field is only assigned and disposed by MeasureString and
		/// createContainer(TextReader).
		/// </summary>
		static Graphics graphics;
		public static HandyForm createContainer( XMLElement xml )
		{
			// Serializes the element to text and parses it again through the TextReader overload,
			// so both entry points share one parsing path.
			System.IO.StringReader sr = new System.IO.StringReader( xml.ToString() );
			return createContainer( sr );
		}
		
		public static HandyForm createContainer( TextReader sr )
		{
			// Steps run in a fixed order: the graphics object is created, the XML is parsed into
			// the new form, the reader is closed even on failure, and only a successful parse
			// reaches hf.Init() and the disposal of the graphics object.
			graphics = Graphics.FromImage( new Bitmap( 1, 1 ) );
			HandyForm hf = new HandyForm();
			XmlTextReader reader = new XmlTextReader( sr );
			try
			{
				// With no resolver, external resources referenced by the XML, such as DTDs, are
				// not fetched.
				reader.XmlResolver = null;
				// Whitespace-only nodes are not returned, so the builders' read loops see only
				// elements, text and end tags.
				reader.WhitespaceHandling = WhitespaceHandling.None;
				createContainer( reader, hf );
			}
			catch( Exception e )
			{
				throw e;
			}
			finally
			{
				reader.Close();
			}
			hf.Init();
			graphics.Dispose();
			return hf;
		}

		/// <summary>
		/// Reads to the end of the document. Tag names are matched after upper-casing, so "panel"
		/// and "PANEL" are equal. FORM only consumes its attributes, so any elements nested inside
		/// it are still reached by later Read calls in this same loop. Unknown elements and all end
		/// tags are passed over.
		/// </summary>
		private static void createContainer( XmlTextReader reader, HandyForm form )
		{
			while(reader.Read())
			{
				switch( reader.NodeType ) 
				{ 
					case XmlNodeType.Element:
						switch( reader.Name.ToUpper() )
						{
							case "FORM":
								while( reader.MoveToNextAttribute() )
									switch( reader.Name.ToUpper() )
									{
										case "DISPOSABLE":
											// Flags are parsed as integers first: "0" gives false,
											// any other integer such as "1" or "2" gives true, and
											// a non-numeric value such as "true" throws
											// FormatException.
											form.Disposable = Convert.ToBoolean(Convert.ToInt32(reader.Value));
											break;
										case "STATUSBAR":
											form.ShowStatusBar = Convert.ToBoolean(Convert.ToInt32(reader.Value));
											break;
									}
								break;
							case "PANEL":
								// A null parent container makes CreatePanel register the panel
								// with form.AddPanel instead of adding it to an enclosing panel.
								HandyPanel panel = CreatePanel( reader, null, form );
								panel.Parent = form;
								break;
							case "TAB-PANEL":
								TabControl tabPanel = createTabControl( reader, form );
								form.SetTabControl( tabPanel );
								break;
							case "MENU":
								MainMenu menu = CreateMainMenu( reader, form );
								form.Menu = menu;
								break;
							case "MENUBAR":
								ToolBar toolBar = CreateToolBar( reader, form );
								toolBar.Parent = form;
								break;
						}
						break;
				}
			}
		}
		
		private static TabControl createTabControl( XmlTextReader reader, HandyForm form )
		{
			TabControl tabControl = new TabControl();
			while( reader.MoveToNextAttribute() )
			{
				switch( reader.Name.ToUpper() )
				{
					case "ID":
						string id = reader.Value;
						break;
				}
			}
			// Each PANEL child consumes its own end tag inside CreateTabPage, so the EndElement
			// that stops this loop is the closing tag of the tab panel itself.
			while(reader.Read() && reader.NodeType != XmlNodeType.EndElement)
			{
				switch( reader.NodeType ) 
				{
					case XmlNodeType.Element: 
						string tag = reader.Name.ToUpper();
						switch( tag )
						{
							case "PANEL":
								TabPage panel = CreateTabPage( reader, form );
								panel.Parent = tabControl;
								break;
							default:
								// Only PANEL children are allowed in a tab panel; any other
								// element aborts the whole build, and createContainer passes the
								// exception on.
								throw new Exception( "Unsupported tag in tab-panel:" + tag );
						}
						break;
				}
			}
			// Shows the first page once all pages have been attached.
			tabControl.SelectedIndex = 0;
			return tabControl;
		}
		
		/// <summary>
		/// The page is registered with the form before its children are built; createControl then
		/// reads its child controls up to the page's end tag. NAME becomes the tab caption.
		/// </summary>
		private static TabPage CreateTabPage( XmlTextReader reader, HandyForm form )
		{
			HandyTabPage panel = new HandyTabPage();
			while( reader.MoveToNextAttribute() )
			{
				string attr = reader.Name.ToUpper();
				switch( attr )
				{
					case "NAME":
						panel.Text = reader.Value;	
						break;
					case "ID":
						panel.ID = reader.Value;	
						break;
					case "SCROLLBAR":
						panel.EnableVScrolling = Convert.ToBoolean(Convert.ToInt32(reader.Value));
						break;
				}
			}
			form.AddPanel( panel );
			createControl( reader, panel, form );
			return panel;
		}
		
		private static HandyPanel CreatePanel( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			HandyPanel container = new HandyPanel();
			// The theme background is the default; COLOURED with a non-zero value replaces it with
			// SystemColors.Control, and "0" keeps the default.
			container.BackColor = HandyThemeConstants.COLOR_BACKGROUND;
			
			while( reader.MoveToNextAttribute() )
			{
				string attr = reader.Name.ToUpper();
				switch( attr )
				{
					case "NAME":
						container.Caption = reader.Value;	
						break;
					case "DESC":
						container.Description = reader.Value;	
						break;
					case "SCROLLBAR":
						container.EnableVScrolling = Convert.ToBoolean(Convert.ToInt32(reader.Value));
						break;
					case "COLOURED":
						if (Convert.ToBoolean(Convert.ToInt32(reader.Value))) {
							container.BackColor = SystemColors.Control;
						}						
						break;
				}
			}
			// A nested panel takes its own placement from a CONSTRAINTS element found among its
			// children, returned through the ref argument, and is added to the parent container. A
			// top-level panel is registered with the form instead, and any constraints found
			// inside it are dropped.
			if( panel != null )
			{
				// Constraints.Empty is what the parent receives when the panel has no CONSTRAINTS
				// child.
				Constraints c = Constraints.Empty;
				createControl( reader, container, form, ref c );
				panel.Add( container, c );
			} else
			{
				createControl( reader, container, form );
				form.AddPanel( container );
			}
			return container;
		}
		
		private static MainMenu CreateMainMenu( XmlTextReader reader, HandyForm form )
		{
			MainMenu menu = new MainMenu();
			// CreateMenuItems returns the same Menu it was given, so this cast is always of the
			// MainMenu created above.
			return (MainMenu)CreateMenuItems( reader, menu, form );
		}
		
		/// <summary>
		/// Every element at this level becomes a HandyMenuItem, and an element named MENU recurses
		/// so that its children become sub-items. The first EndElement ends the level. A leaf item
		/// therefore has to be written as an empty element such as &lt;item text="Open"/&gt;,
		/// because &lt;item&gt;&lt;/item&gt; produces an EndElement that ends the surrounding level
		/// early.
		/// </summary>
		private static Menu CreateMenuItems( XmlTextReader reader, Menu parent, HandyForm form )
		{
			while( reader.Read()	 )
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					HandyMenuItem mi = new HandyMenuItem();
					string name = reader.Name.ToUpper();
					while( reader.MoveToNextAttribute() )
					{
						string attrName = reader.Name.ToUpper();
						string value = reader.Value;
						if( attrName.Equals( "ID" ) )
						{
							form.AddId( value, mi );
							mi.ID = value;
						}
						if( attrName.Equals( "TEXT" ) )
							mi.Text = value;
					}
					// The item joins its parent before its own sub-items are built by the
					// recursive call.
					parent.MenuItems.Add( mi );
					
					if( name == "MENU"	)
					{
						CreateMenuItems( reader, mi, form );
					}
				} 
				else
					if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			return parent;
		}
		
		/// <summary>
		/// Buttons and images are matched by position: the n-th BUTTON gets ImageIndex n, so each
		/// button is expected to carry exactly one ICON attribute. As with menu items, a BUTTON
		/// element has to be empty, because an EndElement stops the loop.
		/// </summary>
		private static ToolBar CreateToolBar( XmlTextReader reader, HandyForm form )
		{
			ToolBar toolBar = new ToolBar();
			Color c = toolBar.BackColor;
			bool hiRes = IsHiRes();
			toolBar.ImageList = new ImageList();
			if( hiRes )
				toolBar.ImageList.ImageSize = new Size( 32, 32 );
			int count = 0;
			while( reader.Read()	 )
			{
				if( reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper().Equals( "BUTTON" ) )
				{
					HandyToolBarButton button = new HandyToolBarButton();
					
					while( reader.MoveToNextAttribute() )
					{
						string attrName = reader.Name.ToUpper();
						string value = reader.Value;
						if( attrName.Equals( "ICON" ) )
						{
							System.IO.Stream iconStream = ImageLoader.LoadIcon( value );
							// A 1x1 placeholder is added when the icon cannot be loaded, so later
							// buttons still point at their own images.
							if( iconStream == null )
								toolBar.ImageList.Images.Add( new Bitmap( 1, 1 ) );
							else if( value.EndsWith( ".ico" ) )
							{
								Icon icon;
								// The requested size picks the matching image from a multi-size
								// .ico file: 32x32 on high-resolution screens, 16x16 otherwise.
								if( hiRes )
									icon = new Icon( iconStream, 32, 32 );
								else
									icon = new Icon( iconStream, 16, 16 );
								toolBar.ImageList.Images.Add( icon );
							} else
							{
								Bitmap bmp = new Bitmap( iconStream );
								toolBar.ImageList.Images.Add( bmp );
							}
						}
						else if( attrName.Equals( "ID" ) )
						{
							// The form registers the id against the whole tool bar, while the
							// button keeps the same id in its ID property.
							form.AddId( value, toolBar );
							button.ID = value;
						}
					}
					button.ImageIndex = count++;
					toolBar.Buttons.Add( button );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			return toolBar;
		}
		
		/// <summary>
		/// Used where the caller has no use for the constraints: a top-level panel or a tab page.
		/// </summary>
		private static void createControl( XmlTextReader reader, IContainer container, HandyForm form )
		{
			Constraints c = Constraints.Empty;
			createControl( reader, container, form, ref c );
		}
		
		/// <summary>
		/// Maps upper-cased tag names to the case numbers of the switch in createControl; it is
		/// built on first use and then shared by all later calls.
		/// </summary>
		private static Hashtable controlTags;
		/// <summary>
		/// Reads the children of a container and hands each recognised element to its builder,
		/// which consumes that element up to its end tag. The first EndElement seen here is
		/// therefore the container's own, and it returns. CONSTRAINTS fills the ref argument, so
		/// the last one wins, and LAYOUT replaces the container's layout. An unrecognised element
		/// is skipped, but if it has an end tag, that end tag ends this loop.
		/// </summary>
		private static void createControl( XmlTextReader reader, IContainer container, HandyForm form, ref Constraints c )
		{
			if( controlTags == null )
			{
				controlTags = new Hashtable( 36, 0.5f );
				controlTags.Add( "CONSTRAINTS", 0 ) ;
				controlTags.Add( "LAYOUT", 1 ) ;
				controlTags.Add( "LABEL", 2 ) ;
				controlTags.Add( "LINK", 3 ) ;
				controlTags.Add( "TEXTAREA", 4 );
				controlTags.Add( "TEXTFIELD", 5 );
				controlTags.Add( "CHOICE", 6 );
				controlTags.Add( "BUTTON", 7 );
				controlTags.Add( "CHECKBOX", 8 );
				controlTags.Add( "SEPARATOR", 9 );
				controlTags.Add( "TABLE", 10 );
				controlTags.Add( "LIST", 11 );
				controlTags.Add( "IMG", 12 );
				controlTags.Add( "TREE", 13 );
				controlTags.Add( "PANEL", 14 );
				controlTags.Add( "BUTTONBOX", 15 );
				controlTags.Add( "UPDOWN", 16 );
				controlTags.Add( "HTML", 17 );
			}
			string tag;
			TableLayout tl;
			while(reader.Read())
			{
				switch( reader.NodeType ) 
				{ 
					case XmlNodeType.Element: 
						tag = reader.Name.ToUpper();
						// Hashtable returns null for a missing key, which is why the lookup is
						// checked before unboxing to int.
						object index = controlTags[tag];
						if( index != null )
						switch( (int)index )
						{
							case 0:
								c = Constraints.CreateInstance( reader );
								break;
							case 1:
								tl = TableLayout.CreateInstance( reader );
								container.setLayout( tl );
								break;
							case 2:
								CreateLabel( reader, container, form );
								break;
							case 3:
								CreateLink( reader, container, form );
								break;
							case 4:
								CreateTextArea( reader, container, form );
								break;
							case 5:
								CreateTextField( reader, container, form );
								break;
							case 6:
								CreateComboBox( reader, container, form );
								break;
							case 7:
								CreateButton( reader, container, form );
								break;
							case 8:
								CreateCheckBox( reader, container, form );
								break;
							case 9:
								CreateSeparator( reader, container, form );
								break;
							case 10:
								CreateMultiLineListBox( reader, container, form );
								break;
							case 11:
								CreateListBox( reader, container, form );
								break;
							case 12:
								CreateImage( reader, container, form );
								break;
							case 13:
								CreateTree( reader, container, form );
								break;
							case 14:
								// A nested panel needs a parent container to add itself to; with a
								// null container the PANEL tag is ignored.
								if( container != null )
									CreatePanel( reader, container, form );
								break;
							case 15 :
								CreateButtonBox( reader, container, form );
								break;
							case 16 :
								CreateUpDown( reader, container, form );
								break;
							case 17 :
								CreateWebBrowser( reader, container, form );
								break;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		private static NumericUpDown CreateUpDown( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			NumericUpDown upDown = new NumericUpDown();
			while( reader.MoveToNextAttribute() )
			{
				if( reader.Name.ToUpper().Equals( "ID" ) )
					form.AddId( reader.Value, upDown );
				if( reader.Name.ToUpper().Equals( "TEXT" ) )
					upDown.Value = Convert.ToInt32( reader.Value );
				// Widens the control by a whole multiple of its default width, e.g. COLS="3" on a
				// default width of 40 gives 120.
				if( reader.Name.ToUpper().Equals( "COLS" ) )
					upDown.Width *= Convert.ToInt32( reader.Value );
			}
			// Stays null when no CONSTRAINTS child appears, and panel.Add then receives null. The
			// loop reads to the element's end tag, so a control element has to be written with an
			// explicit end tag, such as <updown></updown>, for the loop to stop there.
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( upDown, c );
			return upDown;
		}

		private static Garrevik.Handy.Windows.Forms.WebBrowser CreateWebBrowser( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			Garrevik.Handy.Windows.Forms.WebBrowser browser = new Garrevik.Handy.Windows.Forms.WebBrowser();
			while( reader.MoveToNextAttribute() )
			{
				if( reader.Name.ToUpper().Equals( "ID" ) )
					form.AddId( reader.Value, browser );
				if( reader.Name.ToUpper().Equals( "TEXT" ) )
					browser.DocumentText = reader.Value;
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( browser, c );
			return browser;
		}

		private static HandyButtonBox CreateButtonBox( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			HandyButtonBox box = new HandyButtonBox();
			while( reader.MoveToNextAttribute() )
			{
				if( reader.Name.ToUpper().Equals( "ID" ) )
					form.AddId( reader.Value, box );
				if( reader.Name.ToUpper().Equals( "TEXT" ) )
					box.ClickText = reader.Value;
				if( reader.Name.ToUpper().Equals( "ALIGN" ) )
				{
					// The value is compared as written, without upper-casing, so "left" does not
					// match and the alignment keeps its default.
					switch( reader.Value )
					{
						case "LEFT":
							box.Align = HandyButtonBox.LEFT;
							break;
						case "RIGHT":
							box.Align = HandyButtonBox.RIGHT;
							break;
					}
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( box, c );
			return box;
		}
		
		public static TreeView CreateTree( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			TreeView tree = new TreeView();
			// Only ID takes effect here; the value read for TEXT is not applied to the tree.
			tree.Font = HandyThemeConstants.TREE_FONT;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "TEXT" ) )
				{
					string text = reader.Value;
				}
				else if( attrName.Equals( "ID" ) )
				{
					form.AddId( reader.Value, tree );
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( tree, c );
			return tree;
		}
		
		public static Label CreateLabel( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			Label label = new Label();
			label.Font = HandyThemeConstants.LABEL_FONT;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "TEXT" ) )
				{
					label.Text = reader.Value;
				}
				if( attrName.Equals( "COLOR" ) )
				{
					// The hex value is read as ARGB with alpha in the top byte, e.g. "FF0000FF" is
					// opaque blue; a six-digit value leaves the alpha byte at 0.
					label.ForeColor = Color.FromArgb( int.Parse( reader.Value, System.Globalization.NumberStyles.HexNumber ) );
				} else if( attrName.Equals( "ID" ) )
				{
					form.AddId( reader.Value, label);
				}
				else if( attrName.Equals ( "BOLD" ) )
				{
					// BOLD="0" keeps LABEL_FONT, and any other integer switches to the bold theme
					// font.
					bool isBold = Convert.ToBoolean( Convert.ToInt32 ( reader.Value) );
					if (isBold)
						label.Font = HandyThemeConstants.LABEL_BOLD_FONT;
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( label, c );
			return label;
		}

		public static HandyLink CreateLink( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			HandyLink link = new HandyLink();
			link.Font = HandyThemeConstants.LABEL_FONT;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "TEXT" ) )
				{
					link.Text = reader.Value;
				}
				else if( attrName.Equals( "ID" ) )
				{
					form.AddId( reader.Value, link);
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( link, c );
			return link;
		}

		public static Control CreateTextField( XmlTextReader reader, IContainer panel, HandyForm form )
		{ 
			Control tf = null;
			int cols = 10;
			int maxLen = 0;
			string id = null;
			string type = null;
			bool editable = true;
			// Attributes are only collected in this loop; the control is built afterwards, so
			// their order in the XML does not matter.
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				switch( attrName )
				{
					case "MAX_LEN":
						maxLen = Convert.ToInt32( reader.Value );
						break;
					case "COLS":
						cols = Convert.ToInt32( reader.Value );
						break;
					case "ID":
						id = reader.Value;
						break;
					case "TYPE":
						type = reader.Value.ToUpper();
						break;
					case "EDITABLE" :
						editable = !("0".Equals(reader.Value));
						break;
				}
			} 
			// A DATE field gets a fixed theme size, and COLS and MAX_LEN have no effect on it.
			if( type == "DATE" )
			{
				tf = new DateTimePicker();
				tf.Font = HandyThemeConstants.TEXTFIELD_FONT;
				tf.Size = HandyThemeConstants.DEFAULT_DATETIME_PICKER_SIZE;
			}
			else
				if( type == "DECIMAL-NUMBER" )
			{
				MaskTextBox mtb = new MaskTextBox( new NumberValidator( "1.2d;13" ) );
				mtb.MaxLength = maxLen;
				tf = mtb;
				tf.Font = HandyThemeConstants.TEXTFIELD_FONT;
				tf.Size = HandyThemeConstants.DEFAULT_TEXTFIELD_SIZE;
				// Integer division adds half of the default height, e.g. 21 becomes 21 + 10 = 31;
				// the width is then multiplied by COLS, so 50 with the default 10 columns gives
				// 500.
				tf.Height += tf.Height/2;
				tf.Width *= (cols);
				
			} 			
			else
			{
				var mtb = new MaskTextBox( null );
				if( type == "PASSWORD" )
					mtb.PasswordChar = '*';
				mtb.MaxLength = maxLen;
				tf = mtb;
				tf.Font = HandyThemeConstants.TEXTFIELD_FONT;
				tf.Size = HandyThemeConstants.DEFAULT_TEXTFIELD_SIZE;
				tf.Height += tf.Height/2;
				tf.Width *= (cols);
			}
			// Any EDITABLE value other than "0" keeps the field enabled; "0" disables it
			// completely, unlike CreateTextArea, which only makes the text read-only.
			tf.Enabled = editable;
			form.AddId( id, tf );
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( tf, c );
			return tf;
		}
		
		
		/// <summary>
		/// The area is sized from the default text field size, scaled by the number of columns and
		/// rows. It only becomes multiline, with a vertical scroll bar, when ROWS is greater than
		/// one. EDITABLE="0" sets ReadOnly, so the text can still be selected.
		/// </summary>
		public static Control CreateTextArea( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			int cols = 10;
			int rows = 1;
			string id = null;
			bool autoWrap = true;
			bool editable = true;
			while( reader.MoveToNextAttribute() )
			{
				switch( reader.Name.ToUpper() )
				{
					case "ROWS":
						rows = Convert.ToInt32( reader.Value );
						break;
					case "COLS":
						cols = Convert.ToInt32( reader.Value );
						break;
					case "ID":
						id = reader.Value;
						break;
					case "AUTOWRAP":
						autoWrap = Convert.ToBoolean( Convert.ToInt32( reader.Value ) );
						break;
					case "EDITABLE" :
						editable = !("0".Equals(reader.Value));
						break;
				}
			}
			TextBox ta = new TextBox();
			ta.ReadOnly = !editable;
			ta.Font = HandyThemeConstants.TEXTFIELD_FONT;
			form.AddId( id, ta );
			ta.Size = HandyThemeConstants.DEFAULT_TEXTFIELD_SIZE;
			ta.WordWrap = autoWrap;
			// Width is the default times COLS plus 2, e.g. 50 x 10 + 2 = 502.
			ta.Width *= cols;
			ta.Width += 2;
			
			// Half of one row is taken before the multiplication, so with a default height of 20
			// and ROWS="3" the height is 60 + 10 = 70.
			int dh = ta.Height/2;
			ta.Height *= rows;
			ta.Height += dh;
			if( rows > 1 )
			{
				ta.Multiline = true;
				ta.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{	
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ))
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( ta, c );
			return ta;
		}
		
		public static ComboBox CreateComboBox( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			ComboBox box = new ComboBox();
			box.Font = HandyThemeConstants.COMBOBOX_FONT;
			int cols = 10;
			int rows = 1;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "COLS" ) )
				{
					cols = Convert.ToInt32( reader.Value );
				}
				else
				if( attrName.Equals( "ID" ) )
				{
					form.AddId( reader.Value, box );
				}
			}
			box.Size = HandyThemeConstants.DEFAULT_COMBOBOX_SIZE;
			int dw = box.Size.Width;
			// One extra column is added, e.g. a default width of 10 with COLS="10" gives 110, plus
			// 2 more pixels (4 on high-resolution screens).
			box.Width = (cols + 1)*dw;
			box.Width += FitCoordinate(2);
			
			int dh = box.Height/2;
			// rows is never read from the XML here, so the height is always one default height
			// plus half of it.
			box.Height *= rows;
			box.Height += dh;
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( box, c );
			return box;
		}
		
		public static Button CreateButton( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			Button button = new Button();
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "TEXT" ) )
				{
					button.Text = reader.Value;
					// The button font is only set when a TEXT attribute is present.
					button.Font = HandyThemeConstants.BUTTON_FONT;
				}
				else if( attrName.Equals( "ID" ) )
				{
					form.AddId( reader.Value, button );
				} else if( attrName.Equals("TRANSPARENT") )
				{
					// A non-zero TRANSPARENT gives the button the theme background colour used by
					// panels.
					if (Convert.ToBoolean(Convert.ToInt32(reader.Value)))
						button.BackColor = HandyThemeConstants.COLOR_BACKGROUND;
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( button, c );
			return button;
		}
		
		public static void CreateCheckBox( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			string text = null;
			string id = null;
			string group = null;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				switch( attrName )
				{
					case "ID":
						id = reader.Value;
						break;
					case "TEXT":
						text = reader.Value;
						break;
					case "GROUP":
						group = reader.Value;
						break;
				}
			}
			
			Control cb;
			// Only whether a GROUP attribute is present matters here: with one the control is a
			// RadioButton, and WinForms keeps radio buttons within the same parent mutually
			// exclusive.
			if( group == null )
			{
				CheckBox check = new CheckBox();	
				cb = check;
			}
			else
			{
				RadioButton radio = new RadioButton();
				cb = radio;
			}
			// A 15x15 square, doubled to 30x30 on high-resolution screens.
			int size = FitCoordinate( 15 );
			cb.Width = size;
			cb.Height = size;
			cb.Font = HandyThemeConstants.TEXTFIELD_FONT;
			if( id != null )
			{
				form.AddId( id, cb );
			}
			
			if( text != null )
			{
				cb.Text = text;
			}
			Constraints c = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						c = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( cb, c );
		}
		
		public static void CreateSeparator( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			// Any child element, whatever its name, produces one Separator placed by the
			// constraints read from that element, so <separator><constraints .../></separator>
			// yields one separator.
			while(reader.Read())
			{
				switch( reader.NodeType ) 
				{ 
					case XmlNodeType.Element: 
						Separator sep = new Separator();
						Constraints c = Constraints.CreateInstance( reader );
						panel.Add( sep, c );
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		public static MultiLineListBox CreateMultiLineListBox( XmlTextReader reader, IContainer panel,HandyForm form )
		{
			MultiLineListBox list = new MultiLineListBox();
			while( reader.MoveToNextAttribute() )
			{
				if( reader.Name.ToUpper().Equals( "ID" ) )
					form.AddId( reader.Value, list );
			}
			Constraints con = null;
			// COLUMN children are added in document order, so the first COLUMN becomes the first
			// column of the list.
			while(reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if( nodeType == XmlNodeType.Element )
				{
					string tag = reader.Name.ToUpper();
					switch( tag )
					{
						case "COLUMN":
							MultiLineListBox.Column column = CreateColumn( reader );
							list.AddColumn( column );
							break;
						case "CONSTRAINTS":
							con = Constraints.CreateInstance( reader );
							break;
					}
				} else if( nodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( list, con );
			return list;
		}
		
		/// <summary>
		/// Attribute values are upper-cased before use, so ID and TYPE are stored in upper case,
		/// while REFS keeps its original case. WIDTH is required: the column is only created there,
		/// and column.ID is set afterwards without a null check. LAST and FILL select special
		/// formats; any other value is a pixel width that is doubled on high-resolution screens,
		/// e.g. 60 becomes 120.
		/// </summary>
		private static MultiLineListBox.Column CreateColumn( XmlTextReader reader )
		{
			MultiLineListBox.Column column = null;
			string id = null;
			string type = null;
			string align = null;
			string refs = null;
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				string attrValue = reader.Value.ToUpper();
				switch( attrName )
				{
					case "WIDTH":
						switch( attrValue )
						{
							case "LAST":
								column = new MultiLineListBox.Column( MultiLineListBox.Column.ColumnFormat.Last );
								break;
							case "FILL":
								column = new MultiLineListBox.Column( MultiLineListBox.Column.ColumnFormat.Fill );
								break;
							default:
								column = new MultiLineListBox.Column( FitCoordinate( Convert.ToInt32( attrValue ) ) );
								break;
						}
						break;
					case "ID":
						id = attrValue;
						break;
					case "TYPE":
						type = attrValue;
						break;
					case "ALIGN":
						align = attrValue;
						break;
					case "REFS":
						refs = reader.Value;
						break;
				}
			}
			column.ID = id;
			if( type != null )
				column.Type = type;
			if( refs != null )
				column.Refs = refs;
			// An ALIGN value other than RIGHT, LEFT or CENTER leaves the column's default
			// alignment.
			if( align != null )
				switch( align )
			{
				case "RIGHT":
					column.HorizontalAlign = MultiLineListBox.Column.Align.Right;
					break;
				case "LEFT":
					column.HorizontalAlign = MultiLineListBox.Column.Align.Left;
					break;
				case "CENTER":
					column.HorizontalAlign = MultiLineListBox.Column.Align.Center;
					break;
			}
			return column;
		}
		
		/// <summary>
		/// Builds a ListView in Details view with full-row selection. TYPE="ICONS" switches it to
		/// large icons with the bold list font and single-click activation. Each COLUMN child
		/// becomes a header read directly from that element's attributes.
		/// </summary>
		public static ListView CreateListBox( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			HandyListView list = new HandyListView();
			list.View = System.Windows.Forms.View.Details;
			list.FullRowSelect = true;
			list.Font = HandyThemeConstants.LIST_FONT;
			string type = null;
			while( reader.MoveToNextAttribute() )
			{
				if( reader.Name.ToUpper().Equals( "ID" ) )
					form.AddId( reader.Value, list );
				if( reader.Name.ToUpper().Equals( "TYPE" ) )
				{
					type = reader.Value.ToUpper();
					if( type == "ICONS" )
					{
						list.View = View.LargeIcon;
						list.Font = HandyThemeConstants.LIST_BOLD_FONT;
						list.Activation = ItemActivation.OneClick;
					}
				}
			}
			Constraints c = null;
			while(reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if( nodeType == XmlNodeType.Element )
				{
					string tag = reader.Name.ToUpper();
					switch( tag )
					{
						case "COLUMN":
							HandyListViewColumnHeader header = new HandyListViewColumnHeader();
							while( reader.MoveToNextAttribute() )
							{
								string attrName = reader.Name.ToUpper();
								switch( attrName )
								{
									case "WIDTH":
										string attrValue = reader.Value.ToUpper();
										switch( attrValue )
										{
											// LAST and FILL keep the header's default width in
											// this list, and only a numeric width is applied,
											// after scaling.
											case "LAST":
											case "FILL":
												break;
											default:
												header.Width = FitCoordinate( Convert.ToInt32( attrValue ) );
												break;
										}
										break;
									case "ID":
										header.ID = reader.Value;
										break;
									case "NAME":
										header.Text = reader.Value;
										break;
									case "TYPE":
										header.Type = reader.Value;
										break;
									case "REFS":
										header.Refs = reader.Value;
										break;
									case "ALIGN":
										string align = reader.Value.ToUpper();
										switch( align )
										{
											case "LEFT":
												header.TextAlign = HorizontalAlignment.Left;
												break;
											case "RIGHT":
												header.TextAlign = HorizontalAlignment.Right;
												break;
											// Any ALIGN value other than LEFT or RIGHT centres the
											// header, whereas CreateColumn leaves the alignment
											// unchanged in that case.
											default:
												header.TextAlign = HorizontalAlignment.Center;
												break;
										}
										break;
								}
							}
							list.Columns.Add( header );
							break;
						case "CONSTRAINTS":
							c = Constraints.CreateInstance( reader );
							break;
					}
				} else if( nodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( list, c );
			return list;
		}
		
		public static void CreateImage( XmlTextReader reader, IContainer panel, HandyForm form )
		{
			PictureBox picture = new PictureBox();
			string src = null;
			string id = null;
			
			while( reader.MoveToNextAttribute() )
			{
				string attrName = reader.Name.ToUpper();
				if( attrName.Equals( "ID" ) )
				{
					// Unlike the other builders, this one upper-cases the id before registering it
					// with the form.
					id = reader.Value.ToUpper();
				}
				if( attrName.Equals( "SRC" ) )
				{
					src = reader.Value;
				}
				if( id != null )
					form.AddId( id, picture );
				if( src != null )
				{
					Bitmap image = ImageLoader.LoadBitmap( src );
					// The picture box takes the bitmap's size and centres the image; if LoadBitmap
					// returns null, the box keeps its default size and shows no image.
					if( image != null )
					{
						picture.Image = image;
						picture.ClientSize = image.Size;
						picture.Size = image.Size;
						picture.SizeMode = PictureBoxSizeMode.CenterImage;
					}
				}
			} 
			
			Constraints con = null;
			while(reader.Read())
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name.ToUpper().Equals( "CONSTRAINTS" ) )
						con = Constraints.CreateInstance( reader );
				} else if( reader.NodeType == XmlNodeType.EndElement )
				{
					break;
				}
			}
			panel.Add( picture, con );	
		}
	}
}
