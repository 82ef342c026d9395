/*
 * Draws a horizontal line through the control's vertical middle, inset 2 pixels at each end, over
 * the theme background colour.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui {
	public class Separator : Control {
		private Pen pen = new Pen(HandyThemeConstants.COLOR_SEPARATOR);

		public Separator() {
			BackColor = HandyThemeConstants.COLOR_BACKGROUND;
		}

		protected override void OnPaint(PaintEventArgs e) {
			int y = Height / 2;
			int x = 2;
			e.Graphics.DrawLine(pen, x, y, Width - x, y);
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				pen.Dispose();
			base.Dispose(disposing);
		}
	}
}
