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
        HandyStatusBar example;

        public StatusBarMessageWindow(HandyStatusBar example)
            : base()
        {
            this.example = example;
        }

        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case WM_HOTKEY:
                    example.ButtonPressed(msg.WParam.ToInt32());
                    break;

                case 6025:
                    bool refresh = (msg.WParam.ToInt32() == 1);
                    example.ChangeState(refresh);
                    break;

                default:
                    base.WndProc(ref msg);
                    break;
            }
        } 
    }
}
