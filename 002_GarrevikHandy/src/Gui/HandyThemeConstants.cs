using System;
using System.Drawing;

namespace Garrevik.Handy.Gui {
	public class HandyThemeConstants {
		/* background color */
		static public Color COLOR_BACKGROUND = Color.FromArgb(255, 255, 255);
		/* separator color */
		static public Color COLOR_SEPARATOR = Color.FromArgb(0, 0, 0);
		/* label font */
		static public Font LABEL_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/* bold label font */
		static public Font LABEL_BOLD_FONT = new Font("Tahoma", 8, FontStyle.Bold);
		/* combobox font */
		static public Font COMBOBOX_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/* textfield font */
		static public Font TEXTFIELD_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/*  table font  */
		static public Font TABLE_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/* button font */
		static public Font BUTTON_FONT = new Font("Tahoma", 8, FontStyle.Bold);
		/* file chooser font */
		static public Font FILE_CHOOSER_FONT = new Font("Tahoma", 8, FontStyle.Bold);
		/* tree font */
		static public Font TREE_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/* list font */
		static public Font LIST_FONT = new Font("Tahoma", 8, FontStyle.Regular);
		/* bold list font */
		static public Font LIST_BOLD_FONT = new Font("Tahoma", 8, FontStyle.Bold);
		/* bold button box font */
		static public Font BUTTONBOX_BOLD_FONT = new Font("Tahoma", 8, FontStyle.Bold);

		/*  default size in pixels of the text fields.  */
		static public Size DEFAULT_TEXTFIELD_SIZE = GuiBuilder.MeasureString("A", COMBOBOX_FONT);

		/*  default size in pixels of the combo boxes.  */
		static public Size DEFAULT_COMBOBOX_SIZE = GuiBuilder.MeasureString("A", TEXTFIELD_FONT);

		/* default datetime picker size */
		static public Size DEFAULT_DATETIME_PICKER_SIZE = GuiBuilder.FitSize(new System.Drawing.Size(62, 20));
		
		/** Calendar font name */
		static public String CALENDAR_FONT_NAME = "Arial";

		/** Calendar font size */
		static public int CALENDAR_FONT_SIZE = 8;
		
		/** Color that indicates OfflineStatus */
		static public Color OFFLINE_STATUS_COLOR = Color.Pink;
		
		/** Color that indicates OnlineStatus */
		static public Color ONLINE_STATUS_COLOR = Color.Aquamarine;
	}
}
