using Microsoft.WindowsCE.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// Receives window messages for a HandyStatusBar. WM_HOTKEY passes the hot key id from WParam
    /// to ButtonPressed, message 6025 passes whether WParam equals 1 to ChangeState, and every
    /// other message goes to the base handling.
    /// </summary>
    public class StatusBarMessageWindow : MessageWindow
    {
        public const int WM_HOTKEY = 0x0312;
        HandyStatusBar statusBar;

        public StatusBarMessageWindow(HandyStatusBar statusBar)
            : base()
        {
            this.statusBar = statusBar;
        }

        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case WM_HOTKEY:
                    statusBar.ButtonPressed(msg.WParam.ToInt32());
                    break;

                case Garrevik.Handy.Net.NetworkManager.WM_CHANGE_STATUS:
                    bool online = (msg.WParam.ToInt32() == 1);
                    statusBar.ChangeState(online);
                    break;

                default:
                    base.WndProc(ref msg);
                    break;
            }
        } 
    }
}
