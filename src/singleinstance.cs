/*
 * Keeps one copy of the app running through a named mutex: Start reports whether this process
 * created it, ShowFirstInstance broadcasts a registered window message that MainWindow's hook
 * answers by showing itself, and Stop releases the mutex.
 */
using System;
using System.Threading;

namespace Insomniate
{
    public static class SingleInstance
    {
        private static Mutex mutex;

        public static bool Start()
        {
            bool IsOnlyInstance = false;
            // The out flag reports whether this call created the named mutex.
            mutex = new Mutex(true, "InsomniateApp", out IsOnlyInstance);
            return IsOnlyInstance;
        }

        //Send a message to all instances to show main window, including this instance.
        public static void ShowFirstInstance()
        {
            WinApi.PostMessage(
                (IntPtr)WinApi.HWND_BROADCAST,
                WM_SHOWFIRSTINSTANCE,
                IntPtr.Zero,
                IntPtr.Zero);
        }

        //Free mutex.
        public static void Stop()
        {
            mutex.ReleaseMutex();
        }

        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}");
    }
}
