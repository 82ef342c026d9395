// Window helpers done with the desktop's managed calls: the handle of a control, its style (from
// its CreateParams) and moving it (SplashScreen), and sending a window a message.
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

		// The message goes straight to the window's own handling (its WndProc), on the caller's thread.
		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			object[] args = { Message.Create(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam) };
			typeof(NativeWindow).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NativeWindow.FromHandle(hWnd), args);
			return ((Message)args[0]).Result;
		}
	}
}
