/*
 * Routes the Enter key to a given window as a hot key: a message filter takes each Enter key-down
 * of the application and hands that window WM_HOTKEY (id and key both Enter) instead.
 */
using System;
using System.Windows.Forms;
using Garrevik.Handy.Win32;

namespace Garrevik.Handy.Gui
{
    public class RegisterHKeys : IMessageFilter
    {
        private IntPtr hWnd;

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != 0x0100 || m.WParam.ToInt32() != (int)Keys.Enter)
                return false;
            Win32Window.SendMessage(hWnd, StatusBarMessageWindow.WM_HOTKEY, m.WParam.ToInt32(), 0);
            return true;
        }

        /// <summary>
        /// The hot key id equals the Enter key code, so StatusBarMessageWindow passes that same
        /// code to ButtonPressed when Enter is pressed.
        /// </summary>
        public static void RegisterRecordKey(IntPtr hWnd)
        {
            RegisterHKeys filter = new RegisterHKeys();
            filter.hWnd = hWnd;
            Application.AddMessageFilter(filter);
        }
    }
}
