using System.Drawing;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class MonitorsHelper
    {
        /// <summary>
        /// The primary monitor's working area (without the taskbar), in device pixels.
        /// </summary>
        public static Rectangle GetPrimaryWorkingArea()
        {
            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
        }

        /// <summary>
        /// The working area (without the taskbar), in device pixels, of the monitor that holds the
        /// point, or of the one nearest to it.
        /// </summary>
        public static Rectangle GetWorkingAreaForPoint(System.Windows.Point point)
        {
            return System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y)).WorkingArea;
        }

        /// <summary>
        /// True when the taskbar of the primary monitor stands at its left edge.
        /// </summary>
        public static bool IsLeftTaskbar()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            return screen.WorkingArea.Left > screen.Bounds.Left;
        }
    }
}
