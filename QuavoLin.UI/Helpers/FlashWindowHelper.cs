/*
 * Flashes a WPF window through the Win32 FlashWindowEx call, by filling a FLASHWINFO struct with
 * the window's handle and its flash settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace QuavoLin.UI.Helpers
{
    public static class FlashWindowHelper
    {
        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public UInt32 cbSize;
            public IntPtr hwnd;
            public UInt32 dwFlags;
            public UInt32 uCount;
            public UInt32 dwTimeout;
        }

        //Stop flashing. The system restores the window to its original state. 
        const UInt32 FLASHW_STOP = 0;

        //Flash continuously, until the FLASHW_STOP flag is set. 
        const UInt32 FLASHW_ALL = 3;

        public static void Flash(Window window)
        {
            WindowInteropHelper wih = new WindowInteropHelper(window);

            FLASHWINFO fi = new FLASHWINFO();
            // FlashWindowEx requires cbSize to hold the struct's own size in bytes.
            fi.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));
            // Handle is IntPtr.Zero until the window's native window has been created, so call
            // this after the window is shown.
            fi.hwnd = wih.Handle;
            fi.dwFlags = 2;
            // uCount is the number of times the window flashes.
            fi.uCount = 2;
            // A dwTimeout of 0 makes FlashWindowEx use the default cursor blink rate.
            fi.dwTimeout = FLASHW_STOP;
            FlashWindowEx(ref fi);
        }
    }
}
