/*
 * A one-line date field that paints its own text and, on each tap, shows a day-picker popup below
 * or above it. The popup holds the actual date. This control keeps only an empty flag, raises the
 * popup's ValueChanged and CloseUp as its own events, and repaints when the date changes. Painting
 * goes through an off-screen bitmap that is rebuilt when the size changes, and the date is shown
 * in the fixed dd.MM.yyyy form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Garrevik.Handy.Gui
{
    public class DateTimePicker : Control
    {
	    /// <summary>
	    /// Static, so setting Locale changes it for every picker at once.
	    /// </summary>
	    private static System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("ru-RU", false);
        private Bitmap m_bmp;
        private Graphics m_graphics;
        private SolidBrush m_brushFore;
        private SolidBrush m_brushDisabled;
        private SolidBrush m_brushFrame;
        private Pen m_penFrame;

        /// <summary>
        /// When set, Text returns an empty string and nothing is painted, but Value still returns
        /// the popup's last date.
        /// </summary>
        private bool m_empty;

        /// <summary>
        /// Event raised when the value changes for the control
        /// </summary>
        public event System.EventHandler ValueChanged;

        /// <summary>
        /// Occurs when the Calendar closes.
        /// </summary>
        public event System.EventHandler CloseUp;

        /// <summary>
        /// Occurs when the Calendar drops down.
        /// </summary>
        public event System.EventHandler DropDown;

        /// <summary> 
        /// Gets the maximum date and time that can be selected in the control.
        /// </summary>
        public static System.DateTime MaxDateTime
        {
            get { return DateTime.MaxValue; }
        }

        /// <summary> 
        /// Gets the minimum date and time that can be selected in the control.
        /// </summary>
        public static System.DateTime MinDateTime
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// Gets or sets value associated with the control
        /// </summary>
        public System.DateTime Value
        {
            get
            {
                return m_dayPicker.Value;
            }
            set
            {
                m_empty = false;
                m_dayPicker.Value = value;
            }
        }

        /// <summary>
        /// Clears DateTimePicker's selected value
        /// </summary>
        public void Clear()
        {
            m_empty = true;
            this.Invalidate();
        }

        /// <summary>
        /// Gets or sets the user selected time
        /// </summary>
        public override string Text
        {
            get
            {
                if (m_empty)
                    return "";
                return Value.ToString("dd.MM.yyyy");
            }
            set
            {
                if (value != "")
                {
                    DateTimeFormatInfo format = new DateTimeFormatInfo();
                    format.ShortDatePattern = "dd.MM.yyyy";

                    // The "d" format resolves to the ShortDatePattern set above, so only input
                    // that matches dd.MM.yyyy exactly parses; anything else makes ParseExact
                    // throw.
                    Value = DateTime.ParseExact(value, "d", format);

                    m_empty = false;
                }
                else
                    m_empty = true;
            }
        }

        /// <summary>
        /// Gets or sets the culture associated with DateTimePicker
        /// </summary>
        public static System.Globalization.CultureInfo Locale
        {
            get { return culture; }
            set {  culture = value; }
        }

        DayPickerPopup m_dayPicker = new DayPickerPopup();

        public DateTimePicker()
        {
            m_dayPicker.CloseUp += new EventHandler(OnDayPickerCloseUp);
            m_dayPicker.ValueChanged += new EventHandler(OnDayPickerValueChanged);

            m_empty = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The bitmap and brushes are created lazily here, so nothing is drawn before the first
            // paint.
            CreateMemoryBitmap();
            CreateGdiObjects();

            m_graphics.Clear(BackColor);
            Size szText = m_graphics.MeasureString(this.Text, Font).ToSize();
            m_graphics.DrawString(
                this.Text,
                Font,
                Enabled ? m_brushFore : m_brushDisabled,
                3,
                (Height - szText.Height) / 2
                );
            m_graphics.DrawRectangle( m_penFrame, 0,0, Width-1, Height-1);
    		 // On high-resolution screens a second inner rectangle makes the frame two pixels
    		 // thick.
    		 if( GuiBuilder.IsHiRes() )
				m_graphics.DrawRectangle( m_penFrame, 1,1, Width-3, Height-3);
    		

            e.Graphics.DrawImage(m_bmp, 0, 0);
        }

        /// <summary>
        /// Left empty because OnPaint covers the whole area with the bitmap, so erasing first would
        /// only cause flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The popup is attached to the top-level control the first time it is tapped, so it
            // can overlap sibling controls.
            if (m_dayPicker.Parent == null)
                TopLevelControl.Controls.Add(this.m_dayPicker);

            Point pt = new Point( Left, Bottom + 1 );
            Point a = this.Parent.PointToScreen( this.Parent.Location );
            Point b = this.TopLevelControl.PointToScreen( this.Parent.Location );
            // Both controls convert the same point, so the difference is just the offset between
            // their client origins, which moves pt from parent coordinates into top-level
            // coordinates.
            pt.Offset( a.X-b.X, a.Y-b.Y );

            if ( pt.Y + m_dayPicker.Size.Height > TopLevelControl.ClientRectangle.Height )
            {
                // If the popup would run past the bottom, it flips above the control: with Bottom
                // 200, Height 20 and popup height 150, pt.Y goes from 201 to 29, so the popup ends
                // one pixel above the control's top at 180.
                pt.Y = pt.Y - (this.Height + m_dayPicker.Size.Height + 2);
                if ( pt.Y < 0 )
                    pt.Y = TopLevelControl.ClientRectangle.Height - m_dayPicker.Size.Height;
            }
            if ( pt.X + m_dayPicker.Size.Width > TopLevelControl.ClientRectangle.Width )
            	pt.X = TopLevelControl.ClientRectangle.Width - m_dayPicker.Size.Width;
            
            // Passing !Visible makes each tap toggle the popup open or shut.
            m_dayPicker.Display(
                !m_dayPicker.Visible,
                pt.X,
                pt.Y,
                BackColor,
                ForeColor
                );

            // The events are chosen from the popup's new visibility after the toggle.
            if (m_dayPicker.Visible && DropDown != null)
                DropDown(this, EventArgs.Empty);

            if (m_dayPicker.Visible == false && CloseUp != null)
                CloseUp(this, EventArgs.Empty);
        }

        private void OnDayPickerCloseUp(object sender, EventArgs e)
        {
            if (this.CloseUp != null)
                CloseUp(this, EventArgs.Empty);

            // Closing the popup marks the field as filled, so a cleared picker shows a date again.
            m_empty = false;
        }

        private void OnDayPickerValueChanged(object sender, EventArgs e)
        {
            this.Invalidate();
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        private void CreateMemoryBitmap()
        {
            // The buffer is rebuilt only when the control is resized, and the old Graphics and
            // Bitmap are disposed first.
            if (m_bmp == null || m_bmp.Width != this.Width || m_bmp.Height != this.Height )
            {
                if (m_bmp != null)
                {
                    m_graphics.Dispose();
                    m_bmp.Dispose();
                }
                m_bmp = new Bitmap(this.Width, this.Height);
                m_graphics = Graphics.FromImage(m_bmp);
            }
        }

        private void CreateGdiObjects()
        {
            if (m_brushFrame == null)
				m_brushFrame = new SolidBrush(SystemColors.WindowFrame);
            if (m_penFrame == null)
                m_penFrame = new Pen(SystemColors.WindowFrame);

            // The foreground brush is recreated when ForeColor changes, so colour changes show on
            // the next paint.
            if (m_brushFore == null || m_brushFore.Color != ForeColor)
                m_brushFore = new SolidBrush(ForeColor);

            if (m_brushDisabled == null)
                m_brushDisabled = new SolidBrush(SystemColors.GrayText);
        }
    }
}
