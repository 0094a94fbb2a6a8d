/*
 * Lets a window maximize to the work area of the monitor it is nearest to, instead of the whole
 * monitor. WindowInitialized adds a message hook once the window has a handle. On each
 * WM_GETMINMAXINFO the hook asks Windows for that monitor's full and work rectangles. It then
 * writes the work area's offset and size back into the MINMAXINFO that the message points to,
 * before Windows uses it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    /// <summary>
    /// Keeps a borderless window, when maximized, inside the working area of its monitor (without
    /// covering the taskbar).
    /// </summary>
    public static class WindowSizing
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// These structs mirror Win32 structures that are copied to and from native memory as they
        /// stand, so their field order and int widths must match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        /// <summary>
        /// Hooks the window's messages; call it once its handle exists (SourceInitialized).
        /// </summary>
        public static void WindowInitialized(Window window)
        {
            // If no HwndSource exists for the handle, for example before SourceInitialized,
            // FromHwnd gives null and the null-conditional call adds no hook.
            var handle = new WindowInteropHelper(window).Handle;
            HwndSource.FromHwnd(handle)?.AddHook(WindowProc);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // All other messages pass through untouched. handled stays false, so Windows still
            // processes WM_GETMINMAXINFO, using the values written here.
            if (msg == WM_GETMINMAXINFO)
            {
                SetMaximizedBounds(hwnd, lParam);
            }
            return IntPtr.Zero;
        }

        private static void SetMaximizedBounds(IntPtr hwnd, IntPtr lParam)
        {
            // DEFAULTTONEAREST always yields a monitor for a window that is off-screen. A zero
            // handle or a failed info call leaves Windows' default maximize bounds in place.
            var monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor == IntPtr.Zero)
            {
                return;
            }
            // GetMonitorInfo needs cbSize set to the struct's size before the call.
            var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (!GetMonitorInfo(monitor, ref info))
            {
                return;
            }
            var mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);
            var work = info.rcWork;
            var area = info.rcMonitor;
            // The max position is relative to the monitor's own origin. Example: a 1920x1080
            // monitor at (0,0) with a 40-pixel taskbar at the bottom has work area
            // (0,0)-(1920,1040), giving position (0,0) and size 1920x1040. With a 60-pixel taskbar
            // on the left, the position becomes (60,0) and the size 1860x1080.
            mmi.ptMaxPosition.X = Math.Abs(work.Left - area.Left);
            mmi.ptMaxPosition.Y = Math.Abs(work.Top - area.Top);
            mmi.ptMaxSize.X = Math.Abs(work.Right - work.Left);
            mmi.ptMaxSize.Y = Math.Abs(work.Bottom - work.Top);
            // The changed struct must be copied back into the message's buffer, because that
            // buffer is where Windows reads the result.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
