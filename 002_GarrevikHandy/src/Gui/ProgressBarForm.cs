/*
 * Shows a modal dialog whose progress bar bounces back and forth until another thread sets
 * AsyncClosed. Run enables the timer and then blocks in ShowDialog. Each tick of the timer runs
 * ProgressBarStep, which either closes the form once AsyncClosed is set or moves the bar one delta
 * step, reversing at either end. OnLoad and OnGotFocus recentre the native window in the screen's
 * working area at realSize; the form keeps the desktop's caption.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui {
	public class ProgressBarForm : Form {
		public const int
		GWL_STYLE = (-16), GWL_EXSTYLE = (-20), GWL_USERDATA = (-21), GWL_ID = (-12),
		WS_BORDER = (8388608), WS_CAPTION = (12582912);

		private Label description;
		private ProgressBarEx progressBar;
		private Timer timer;
		private int progressBarDelta;
		private object asyncClosedLock;
		private bool asyncClosed;

		private Size realSize;

		public ProgressBarForm(string title, string message) {
			Text = title;
			MaximizeBox = MinimizeBox = false;
			asyncClosedLock = new object();
			progressBarDelta = 1;
			realSize = GuiBuilder.FitSize(new Size(200, 90));
			description = new Label();
			description.Text = message;
			description.Font = HandyThemeConstants.LABEL_FONT;
			description.Bounds = new Rectangle(GuiBuilder.FitPoint(new Point(5, 5)), GuiBuilder.FitSize(new Size(190, 28)));
			description.Parent = this;
			progressBar = new ProgressBarEx();
			progressBar.Maximum = 20;
			progressBar.Bounds = new Rectangle(GuiBuilder.FitPoint(new Point(5, 36)), GuiBuilder.FitSize(new Size(190, 12)));
			progressBar.Parent = this;
			timer = new Timer();
			timer.Interval = 100;
			timer.Tick += new EventHandler(ProgressBarStep);
		}

		/// <summary>
		/// The lock lets a worker thread set the flag while the UI thread's timer tick reads it.
		/// </summary>
		public bool AsyncClosed {
			get {
				lock (asyncClosedLock) {
					return asyncClosed;
				}
			}
			set {
				lock (asyncClosedLock) {
					asyncClosed = value;
				}
			}
		}

		protected override void OnLoad(EventArgs e) {
			ResizeForm();
		}

		protected override void OnGotFocus(System.EventArgs e) {
			ResizeForm();
		}

		private void ResizeForm() {
			// Centres the window in the working area; for example, a working area 240 wide and a
			// realSize width of 200 give x = 20.
			int x = (Screen.PrimaryScreen.WorkingArea.Width - realSize.Width) / 2;
			int y = (Screen.PrimaryScreen.WorkingArea.Height - realSize.Height) / 2;

			Bounds = new Rectangle(x, y, realSize.Width, realSize.Height);
		}

		public void Run() {
			// The timer is enabled first because ShowDialog does not return until the form is
			// closed.
			timer.Enabled = true;
			base.ShowDialog();
		}

		private void ProgressBarStep(object sender, EventArgs e) {
			if (AsyncClosed) {
				timer.Enabled = false;
				Close();
				return;
			}

			int val = progressBar.Value;
			val += progressBarDelta;
			// For example, with Maximum 100 and delta 1, a value of 101 is clamped to 100 and
			// delta becomes -1, so the bar then moves back down.
			if (val > progressBar.Maximum) {
				val = progressBar.Maximum;
				progressBarDelta = -1;
			} else if (val < progressBar.Minimum) {
				val = progressBar.Minimum;
				progressBarDelta = 1;
			}
			progressBar.Value = val;
		}
	}
}
