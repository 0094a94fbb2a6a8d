using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    /// <summary>
    /// Gives a borderless window the system drop shadow through the desktop window manager; where
    /// the window manager is missing the window stays without a shadow.
    /// </summary>
    public static class DwmDropShadow
    {
        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED = 2;

        /// <summary>
        /// Applies the shadow now when the window has a handle, else once it gets one.
        /// </summary>
        public static void DropShadowToWindow(Window window)
        {
            if (!DropShadow(window))
            {
                window.SourceInitialized += OnWindowSourceInitialized;
            }
        }

        private static void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            DropShadow(window);
            window.SourceInitialized -= OnWindowSourceInitialized;
        }

        private static bool DropShadow(Window window)
        {
            try
            {
                var handle = new WindowInteropHelper(window).Handle;
                if (handle == IntPtr.Zero)
                {
                    return false;
                }
                var policy = DWMNCRP_ENABLED;
                if (DwmSetWindowAttribute(handle, DWMWA_NCRENDERING_POLICY, ref policy, sizeof(int)) != 0)
                {
                    return false;
                }
                var margins = new Margins { Left = 1, Right = 1, Top = 1, Bottom = 1 };
                return DwmExtendFrameIntoClientArea(handle, ref margins) == 0;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
