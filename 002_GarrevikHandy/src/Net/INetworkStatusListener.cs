/*
 * Told by NetworkManager when the network goes on or off line: through its message window when it
 * has one, else by a direct call.
 */
using Microsoft.WindowsCE.Forms;

namespace Garrevik.Handy.Net
{
	public interface INetworkStatusListener
	{
		MessageWindow GetMessageWindow();

		void ChangeState(bool connected);
	}
}
