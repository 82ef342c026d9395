// The calendar that drops down under a DateTimePicker: a month calendar shown at a given place;
// picking a day sets Value and closes it (CloseUp), any change of date raises ValueChanged.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
	public class DayPickerPopup : Control
	{
		private MonthCalendar calendar = new MonthCalendar();

		public event EventHandler CloseUp;
		public event EventHandler ValueChanged;

		public DayPickerPopup()
		{
			Visible = false;
			calendar.MaxSelectionCount = 1;
			calendar.Parent = this;
			Size = calendar.Size;
			calendar.DateChanged += delegate { if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); };
			calendar.DateSelected += delegate
			{
				Visible = false;
				if (CloseUp != null) CloseUp(this, EventArgs.Empty);
			};
		}

		public DateTime Value
		{
			get { return calendar.SelectionStart; }
			set { calendar.SetDate(value); }
		}

		public void Display(bool visible, int x, int y, Color back, Color fore)
		{
			Location = new Point(x, y);
			calendar.BackColor = back;
			calendar.ForeColor = fore;
			Visible = visible;
			if (visible)
				BringToFront();
		}
	}
}
