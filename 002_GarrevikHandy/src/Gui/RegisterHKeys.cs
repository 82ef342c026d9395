/*
 * Routes the Enter key to a given window as a hot key. It calls UnregisterFunc1 for Enter with no
 * modifiers, then RegisterHotKey for the window; the results of both calls are ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace Garrevik.Handy.Gui
{
    public class RegisterHKeys
    {
        // Importing native API method.
        [DllImport("coredll.dll")]
        private static extern bool UnregisterFunc1(KeyModifiers modifiers, int keyID);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, 
            int id, 
            KeyModifiers Modifiers, 
            int key);

        /// <summary>
        /// The hot key id equals the Enter key code, so StatusBarMessageWindow passes that same
        /// code to ButtonPressed when Enter is pressed.
        /// </summary>
        public static void RegisterRecordKey(IntPtr hWnd)
        {
            UnregisterFunc1(KeyModifiers.None, (int)System.Windows.Forms.Keys.Enter);
            RegisterHotKey(hWnd, (int)System.Windows.Forms.Keys.Enter, KeyModifiers.None, (int)System.Windows.Forms.Keys.Enter);
        }
    }
}
