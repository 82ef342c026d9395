// The status bar at the foot of a form: its colour shows whether the client is online
// (ChangeState), and a hardware key routed to it (ButtonPressed) goes on to its KeyDown handlers.
// It listens to the network manager through its own message window (StatusBarMessageWindow).
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Garrevik.Handy.Net;

namespace Garrevik.Handy.Gui
{
	public class HandyStatusBar : Control, INetworkStatusListener
	{
		private MessageWindow window;

		public HandyStatusBar()
		{
			window = new StatusBarMessageWindow(this);
		}

		public MessageWindow GetMessageWindow()
		{
			return window;
		}

		public void ChangeState(bool online)
		{
			BackColor = online ? HandyThemeConstants.ONLINE_STATUS_COLOR : HandyThemeConstants.OFFLINE_STATUS_COLOR;
		}

		public void ButtonPressed(int key)
		{
			OnKeyDown(new KeyEventArgs((Keys)key));
		}
	}
}
