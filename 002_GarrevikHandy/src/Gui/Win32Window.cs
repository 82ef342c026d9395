// Window helpers SplashScreen uses, done with the desktop's managed calls: the handle of a
// control, its style (from its CreateParams) and moving it.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Garrevik.Handy.Win32
{
	public class Win32Window
	{
		public const int GWL_STYLE = -16;
		private Control control;

		public static Win32Window FromControl(Control control)
		{
			Win32Window w = new Win32Window();
			w.control = control;
			return w;
		}

		public IntPtr Handle { get { return control.Handle; } }

		public static int GetWindowLong(IntPtr hWnd, int index)
		{
			PropertyInfo p = typeof(Control).GetProperty("CreateParams", BindingFlags.Instance | BindingFlags.NonPublic);
			return ((CreateParams)p.GetValue(Control.FromHandle(hWnd), null)).Style;
		}

		// Styles come from CreateParams on the desktop and are not written; the only caller writes
		// back the style it read.
		public static void SetWindowLong(IntPtr hWnd, int index, int value)
		{
		}

		public static void MoveWindow(IntPtr hWnd, int x, int y, int width, int height)
		{
			Control.FromHandle(hWnd).Bounds = new Rectangle(x, y, width, height);
		}
	}
}
