// The status bar at the foot of a form: its colour shows whether the client is online
// (ChangeState), and a hardware key routed to it (ButtonPressed) goes on to its KeyDown handlers.
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
	public class HandyStatusBar : Control
	{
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
