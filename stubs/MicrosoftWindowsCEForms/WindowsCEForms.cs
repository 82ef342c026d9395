// Stand-in for the Compact Framework assembly Microsoft.WindowsCE.Forms on desktop WinForms:
// InputPanel (there is no on-screen keyboard here, so it is never enabled), MessageWindow
// (a native window with its own handle whose messages go to WndProc) and Message.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		// The panel never changes state, so no handler is ever called.
		public event EventHandler EnabledChanged { add { } remove { } }
		public bool Enabled { get { return false; } }
		public Rectangle Bounds { get { return Rectangle.Empty; } }
	}

	public struct Message
	{
		internal System.Windows.Forms.Message m;
		public int Msg { get { return m.Msg; } }
		public IntPtr WParam { get { return m.WParam; } }
	}

	public class MessageWindow
	{
		private class Window : System.Windows.Forms.NativeWindow
		{
			internal MessageWindow owner;
			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				Message msg = new Message();
				msg.m = m;
				owner.WndProc(ref msg);
				m = msg.m;
			}
		}

		private Window window = new Window();

		public MessageWindow()
		{
			window.owner = this;
			System.Windows.Forms.CreateParams cp = new System.Windows.Forms.CreateParams();
			cp.Caption = "";
			window.CreateHandle(cp);
		}

		public IntPtr Hwnd { get { return window.Handle; } }

		protected virtual void WndProc(ref Message msg)
		{
			window.DefWndProc(ref msg.m);
		}
	}
}
