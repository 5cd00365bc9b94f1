using System;
using System.Runtime.InteropServices;

namespace Insomniate
{
    /// <summary>
    /// The user32 calls that the single-instance code and the tray's Open item use.
    /// </summary>
    public static class WinApi
    {
        public const int HWND_BROADCAST = 0xffff;
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        //Restores the window, even from minimized, and brings it in front.
        public static void ShowToFront(IntPtr window)
        {
            ShowWindow(window, SW_SHOWNORMAL);
            SetForegroundWindow(window);
        }
    }
}
