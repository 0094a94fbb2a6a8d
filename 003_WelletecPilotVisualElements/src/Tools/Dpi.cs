/*
 * Reads the screen's logical DPI once, in the static constructor, from the whole-screen device
 * context, and keeps it in X and Y for the rest of the process. The first use of the class
 * triggers the read. If no context can be obtained the constructor throws, and the type stays
 * unusable.
 */
using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class Dpi
    {
        /// <summary>
        /// GetDeviceCaps indexes for logical pixels per inch, horizontal and vertical.
        /// </summary>
        public const int LOGPIXELSX = 88;
        public const int LOGPIXELSY = 90;
        public static readonly int X;
        public static readonly int Y;
        
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);
        
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDc, int nIndex);

        static Dpi()
        {
            var hdc = GetDC(IntPtr.Zero);
            // The context is released right after both reads, and nothing is held on the failure
            // path.
            if (hdc != IntPtr.Zero)
            {
                X = GetDeviceCaps(hdc, LOGPIXELSX);
                Y = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);
            }
            else
                throw new InvalidOperationException("Невозможно получить HDC");
        }

        /// <summary>Device pixels per device-independent unit (1/96 inch) for the screen's horizontal DPI.</summary>
        public static double GetScale()
        {
            // Example: 144 DPI gives 1.5. The vertical DPI does not enter this value.
            return X / 96.0;
        }
    }
}
