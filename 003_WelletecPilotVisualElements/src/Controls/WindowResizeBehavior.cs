/*
 * Hooks a WPF window's message loop and answers WM_GETMINMAXINFO. A maximized window then fills
 * the work area of the monitor it is nearest to, and interactive resizing respects the window's
 * MinWidth, MinHeight, MaxWidth and MaxHeight. The constructor captures the device scale factors
 * and Attach installs the hook; Attach does nothing unless the window already has an HwndSource,
 * so it has to run after the native window exists. Each time the message arrives, the struct
 * behind lParam is read, changed and written back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class WindowResizeBehavior
    {
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int LOGPIXELSX = 88;
        public const int LOGPIXELSY = 90;
        private readonly Window _window;
        /// <summary>
        /// Device pixels per WPF unit horizontally, e.g. 1.25 on a 120 DPI display. Both factors
        /// stay zero when the window has no presentation source at construction, and then the min
        /// and max track sizes computed from them are zero as well.
        /// </summary>
        private readonly double _dpiX;
        private readonly double _dpiY;

        [DllImport("User32")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MonitorInfo lpmi);

        public WindowResizeBehavior(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            this._window = window;
            var source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                this._dpiX = source.CompositionTarget.TransformToDevice.M11;
                this._dpiY = source.CompositionTarget.TransformToDevice.M22;
            }
        }

        public void Attach()
        {
            var windowHandle = new WindowInteropHelper(this._window).Handle;
            var source = HwndSource.FromHwnd(windowHandle);
            if (source != null)
            {
                source.AddHook(WindowProc);
            }
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled; every other message passes on untouched.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            return 0;
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var source = PresentationSource.FromVisual(this._window);
            if (source == null || source.CompositionTarget == null)
            {
                return;
            }

            // Copies the native struct into managed memory; the changes below only reach Windows
            // through the StructureToPtr call at the end.
            var mmi = (MinMaxInfo)Marshal.PtrToStructure(lParam, typeof(MinMaxInfo));
            // Adjust the maximized size and position to fit the work area of the correct monitor
            var MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MonitorInfo();
                // MonitorInfo is a class, so it is passed by reference and filled in place, with
                // cbSize already set by its field initializer as Win32 requires. On failure the
                // rectangles keep their zero values.
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                RECT rcWorkArea = monitorInfo.rcWork;
                // The maximized position is relative to the monitor's origin: with a 40-pixel bar
                // on the left, work.left is 40 and monitor.left is 0, so x is 40.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                // The top is moved 5 pixels above the work area and the height below grows by 5.
                // With a work area starting at the monitor top and 1040 pixels high, y is -5 and
                // the maximized height is 1045.
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top)-5;
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top)+5;

                // WPF sizes are in device-independent units, so they are scaled to pixels:
                // MinWidth 400 at a factor of 1.25 gives 500.
                mmi.ptMinTrackSize.x = (int)(this._window.MinWidth * this._dpiX);
                mmi.ptMinTrackSize.y = (int)(this._window.MinHeight * this._dpiY);

                // An unset MaxWidth is positive infinity, and in that case the value Windows
                // supplied stays.
                if (!Double.IsInfinity(this._window.MaxWidth) && !Double.IsNaN(this._window.MaxWidth))
                {
                    mmi.ptMaxTrackSize.x = (int)(this._window.MaxWidth * this._dpiX);
                }

                if (!Double.IsInfinity(this._window.MaxHeight) && !Double.IsNaN(this._window.MaxHeight))
                {
                    mmi.ptMaxTrackSize.y = (int)(this._window.MaxHeight * this._dpiY);
                }
            }
            Marshal.StructureToPtr(mmi, lParam, true);
        }  
      
        #region interop structs
        /// <summary>
        /// Matches the Win32 RECT layout field for field; equality compares all four edges and the
        /// hash is their sum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            /// <summary>
            /// Default all-zero rectangle, used only to pick the short text in ToString.
            /// </summary>
            private static readonly RECT Empty;
            public override string ToString()
            {
                if (this == RECT.Empty)
                {
                    return "RECT {Empty}";
                }
                return string.Concat(new object[] { "RECT { left : ", this.left, " / top : ", this.top, " / right : ", this.right, " / bottom : ", this.bottom, " }" });
            }

            public override bool Equals(object obj)
            {
                return obj is RECT && (RECT)obj == this;
            }

            public override int GetHashCode()
            {
                return this.left.GetHashCode() + this.top.GetHashCode() + this.right.GetHashCode() + this.bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }
        /// <summary>
        /// Sequential layout matching MONITORINFO: size, full monitor rectangle, work-area
        /// rectangle, flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MonitorInfo
        {
            public int cbSize = Marshal.SizeOf(typeof(MonitorInfo));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }
        /// <summary>
        /// Field order mirrors the Win32 MINMAXINFO layout; the unused reserved point must stay
        /// first to keep the other offsets right.
        /// </summary>
        public struct MinMaxInfo
        {
            private POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        public struct POINT
        {
            public int x;
            public int y;
        }

        #endregion
    }
}
