/*
 * Provides a base class that gives each window type one lazily created instance, and a helper that
 * asks Windows to leave a window out of screen captures through SetWindowDisplayAffinity.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DesktopNotes.Utils
{
    public abstract class SingletonWindow<T> : Window where T : SingletonWindow<T>, new()
    {
        private static T _instance;
        public static T Instance
        {
            get
            {
                // Nothing in this class clears _instance, so the first window created is the one
                // returned on every later read.
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }

        protected SingletonWindow()
        {
        }
    }

    internal static class UserInputProtection
    {
        private const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;

        [DllImport("user32.dll")]
        private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint affinity);

        public static void DisableWindowScreenshot(Window wnd)
        {
            try
            {
                // The handle is zero until the window has been shown, so this only takes effect
                // after the window has a handle. Any failure is swallowed.
                var windowHandle = new WindowInteropHelper(wnd).Handle;
                SetWindowDisplayAffinity(windowHandle, WDA_EXCLUDEFROMCAPTURE);
            }
            catch (Exception)
            {
            }
        }
    }
}
