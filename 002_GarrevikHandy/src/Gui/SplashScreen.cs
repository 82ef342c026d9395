/*
 * Shows a modal waiting screen with an animated image and a close area that the user can tap to
 * cancel. The constructor draws the static background, the close image and two text lines into a
 * back buffer, then clips that buffer to the animation rectangle. On each animator tick
 * RepaintForm invalidates the form, and OnPaint redraws only the animation area in the buffer
 * before copying the buffer to the screen. A tap inside rects[2] calls the supplied canceler once
 * and sets AsyncClosed, and the next tick stops the animation and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garrevik.Handy.Win32;

namespace Garrevik.Handy.Gui {
	// класс нельзя наследовать от Dialog, так как у него есть метод ShowDialog, следовательно нужно ему стать просто Form. 
	public partial class SplashScreen : Form {
		private const int IMAGE_FRAME_COUNT = 15;
		private Rectangle[] rects;
		private Size realSize;
		private Size animSize = GuiBuilder.FitSize(new Size(50, 50));

		/// <summary>
		/// 0 background
		/// 1 process
		/// 2 close
		/// </summary>
		private Bitmap[] images = new Bitmap[] {
			ImageLoader.LoadBitmap("images.background.png"),
			ImageLoader.LoadBitmap("images.process.png"),
			ImageLoader.LoadBitmap("images.close.png")
		};
		private Animator drawer;
		private object asyncClosedLock = new object();
		private bool asyncClosed = false;

		private Bitmap backBuffer;
		private Graphics backGraphics;

		private EventHandler canceler;

		/// <summary>
		/// The order matters: rects and the animator must exist before initBackBuffer draws with
		/// them.
		/// </summary>
		public SplashScreen(EventHandler canceler) {
			initRects();
			initForm();
			initAnimator();
			initBackBuffer();
			this.canceler = canceler;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				backGraphics.Dispose();
				backBuffer.Dispose();
				foreach (Bitmap image in images)
					image.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Left empty so that nothing is erased before OnPaint; the whole form comes from the back
		/// buffer.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {

		}

		protected override void OnPaint(PaintEventArgs e) {
			// Because backGraphics is clipped to rects[1], this background redraw clears only the
			// animation area, and the text and close image in the buffer are left untouched.
			backGraphics.DrawImage(images[0], 0, 0);
			drawer.nextFrame(backGraphics, images[1], rects[1].X, rects[1].Y, Color.White);
			// The colour passed here is the same one initBackBuffer clears the buffer with.
			drawer.drawImageTransparency(e.Graphics, backBuffer, rects[0], rects[0], Color.FromArgb(100, 99, 98));
		}

		protected override void OnGotFocus(System.EventArgs e) {
			CenterInWorkingArea();
		}

		/// <summary>
		/// Runs on every animator tick. This is where a cancel set by StylusClick, or by another
		/// thread through AsyncClosed, takes effect.
		/// </summary>
		protected void RepaintForm(object sender, EventArgs e) {
			if (AsyncClosed) {
				drawer.doAnimate(false);
				Close();
				return;
			}
			Invalidate();
		}

		protected void CenterInWorkingArea() {
			// For example, a working area 240 wide and a realSize width of 200 give x = 20.
			int x = (Screen.PrimaryScreen.WorkingArea.Width - realSize.Width) / 2;
			int y = (Screen.PrimaryScreen.WorkingArea.Height - realSize.Height) / 2;

			IntPtr hWnd = Win32Window.FromControl(this).Handle;
			int style = Win32Window.GetWindowLong(hWnd, Win32Window.GWL_STYLE);
			// The style is written back unchanged, and the window is then moved to the centre of
			// the working area at realSize.
			Win32Window.SetWindowLong(hWnd, Win32Window.GWL_STYLE, style);
			Win32Window.MoveWindow(hWnd, x, y, realSize.Width, realSize.Height);
		}

		public void DisplayScreen() {
			drawer.doAnimate(true);
			// The animation starts before ShowDialog, which blocks until RepaintForm calls Close.
			base.ShowDialog();
		}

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

		private Rectangle getImageRect(Bitmap image) {
			return new Rectangle(0, 0, image.Width, image.Height);
		}

		private void initBackBuffer() {
			backBuffer = new Bitmap(images[0].Width, images[0].Height);
			backGraphics = Graphics.FromImage(backBuffer);
			backGraphics.Clear(Color.FromArgb(100, 99, 98));

			drawer.drawImageTransparency(backGraphics, images[0], rects[0], getImageRect(images[0]), Color.Black);
			drawer.drawImageTransparency(backGraphics, images[2], rects[2], getImageRect(images[2]), Color.Black);

			// For example, if FitCoordinate(12) returns 12, rects[1].Y is 40 and the process image
			// is 50 high, the two lines are drawn at y 102 and 114.
			int lineSpacing = GuiBuilder.FitCoordinate(12);
			int textY = rects[1].Y + images[1].Height + lineSpacing;
			drawer.drawCenteredLabel("Подождите,", backGraphics, realSize.Width, textY);
			drawer.drawCenteredLabel("идет запрос информации", backGraphics, realSize.Width, textY + lineSpacing);

			// The clip is set last so that the static drawing above covers the whole buffer; after
			// this, only rects[1] can be changed.
			backGraphics.Clip = new Region(rects[1]);
		}
		private void initAnimator() {
			drawer = new Animator(IMAGE_FRAME_COUNT, animSize.Width, animSize.Height);
			// RepaintForm is registered as the tick handler with the value 100.
			drawer.setTimer(new EventHandler(RepaintForm), 100);
		}

		private void initForm() {
			WindowState = FormWindowState.Normal;
			MaximizeBox = false;
			ControlBox = false;
			MinimizeBox = false;
			MouseDown += new MouseEventHandler(StylusClick);
			CenterInWorkingArea();
		}

		private void StylusClick(object sender, MouseEventArgs e) {
			// The !AsyncClosed test makes repeated taps call canceler only once. canceler runs
			// before the flag is set, so the form is still open while it executes.
			if (rects[2].Contains(e.X, e.Y) && !AsyncClosed) {
				canceler(sender, e);
				AsyncClosed = true;
			}
		}
	}
}
