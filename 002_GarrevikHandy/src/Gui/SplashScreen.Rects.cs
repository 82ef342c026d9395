// The other part of SplashScreen: the places of its background, animation and close images and
// the window's size; an image missing from the resources becomes a blank one of its place's size.
using System.Drawing;

namespace Garrevik.Handy.Gui {
	public partial class SplashScreen {
		private void initRects() {
			realSize = GuiBuilder.FitSize(new Size(200, 160));
			Size close = GuiBuilder.FitSize(new Size(20, 20));
			rects = new Rectangle[] {
				new Rectangle(Point.Empty, realSize),
				new Rectangle((realSize.Width - animSize.Width) / 2, GuiBuilder.FitCoordinate(40), animSize.Width, animSize.Height),
				new Rectangle(realSize.Width - close.Width - 4, 4, close.Width, close.Height)
			};
			Size[] sizes = { realSize, new Size(animSize.Width * IMAGE_FRAME_COUNT, animSize.Height), close };
			for (int i = 0; i < images.Length; i++)
				if (images[i] == null) {
					images[i] = new Bitmap(sizes[i].Width, sizes[i].Height);
					// A blank background is the form's colour: a transparent one left the window black.
					if (i == 0)
						using (Graphics g = Graphics.FromImage(images[i]))
							g.Clear(BackColor);
				}
		}
	}
}
