/*
 * Draws the frames of a horizontal sprite strip one at a time and draws centred labels; a Windows
 * Forms timer can drive the repeated redraws. nextFrame cuts the current frame out of the strip
 * and draws it with one key colour treated as transparent. It then advances a frame counter that
 * is kept between calls and wraps around. setTimer must run before doAnimate, which only turns
 * that timer on or off.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garrevik.Handy.Gui;


namespace Garrevik.Handy.Gui
{
	public class Animator
	{
		
		private int frames;
		private Size frameSize;

		private int frameIndex;
		
		private Brush brush;
		private Timer timer;

		public Animator(int frames, int width, int height)
		{
			this.frames = frames;
			frameSize = new Size(width, height);
			brush = new SolidBrush(Color.Black);
		}
		
		public void nextFrame(Graphics g, Bitmap image, int destX, int destY, Color color)
		{
			// Frames sit side by side on one row, so frame 2 of a 32-pixel-wide strip starts at x
			// = 64 and y = 0.
			int x = frameSize.Width*frameIndex;

			Rectangle srcRect = new Rectangle(x,0,frameSize.Width,frameSize.Height);
			Rectangle destRect = new Rectangle( destX, destY, frameSize.Width, frameSize.Height );

			drawImageTransparency(g, image, destRect, srcRect, color);

			// With 4 frames the index runs 0, 1, 2, 3 and then back to 0.
			frameIndex++;

			if ( frameIndex == frames )
				frameIndex = 0;
		}
		
		public void drawImageTransparency(Graphics g, Bitmap image, Rectangle dest, Rectangle src, Color color)
		{
			ImageAttributes imageAttributes = new ImageAttributes();
			// Using the same colour as both the low and high bound means only pixels of exactly
			// that colour are skipped.
			imageAttributes.SetColorKey( color, color );
		
			g.DrawImage( image, dest,
				src.X, src.Y, src.Width, src.Height,
				GraphicsUnit.Pixel, imageAttributes );
		}
		public void drawCenteredLabel(String label, Graphics g, int width, int y )
		{
			Size size = GuiBuilder.MeasureString(label, HandyThemeConstants.LABEL_FONT);
			// Halving the spare width centres the text: a width of 240 and text 100 wide give x =
			// 70.
			int x = (width-size.Width)>>1;
			int h = GuiBuilder.FitCoordinate((int)HandyThemeConstants.LABEL_FONT.Size + 4 );
			RectangleF descRect = new RectangleF( x, y, size.Width, h );

			g.DrawString(label, HandyThemeConstants.LABEL_FONT, brush, descRect);
		}
	
		
		public void setTimer( EventHandler handler, int interval)
		{
			timer = new Timer();
			timer.Interval = interval;
			timer.Enabled = false;
			
			timer.Tick += handler;
		}
	
		
		public void doAnimate(bool flag)
		{
			timer.Enabled = flag;
		}
	}
}
