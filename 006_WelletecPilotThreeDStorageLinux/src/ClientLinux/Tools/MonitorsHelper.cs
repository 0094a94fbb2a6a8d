/*
 * Reads the desktop work area by running xprop for the root window's _NET_WORKAREA property and
 * parsing the output into an Avalonia Rect. It also records in IsLeftTaskbar whether that area
 * starts to the right of x = 0.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Avalonia;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools
{
    public static class MonitorsHelper
    {
        /// <summary>
        /// Stays null until a parse succeeds, then becomes true when the work area's left edge is
        /// greater than zero.
        /// </summary>
        public static bool? IsLeftTaskbar { get; private set; } = null;
        public static Rect GetDisplayWorkingArea()
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = "xprop";
                p.StartInfo.Arguments = " -root _NET_WORKAREA";
                p.Start();

                var output = p.StandardOutput.ReadToEnd();
                var workAreaRect = new Rect();

                try
                {
                    p.WaitForExit();
                    // Takes the text after the first '=' and reads the last four comma-separated
                    // values as left, top, width and height. For example, "= 0, 27, 1920, 1053"
                    // gives Rect(0, 27, 1920, 1053). A parse failure or fewer than four values
                    // throws a SystemException, which is caught, so an empty Rect is returned.
                    var regionValues = output.Substring(output.IndexOf('=') + 1).Split(",");
                    var height = int.Parse(regionValues.Last(), System.Globalization.CultureInfo.InvariantCulture);
                    var width = int.Parse(regionValues.SkipLast(1).Last(), System.Globalization.CultureInfo.InvariantCulture);
                    var top = int.Parse(regionValues.SkipLast(2).Last(), System.Globalization.CultureInfo.InvariantCulture);
                    var left = int.Parse(regionValues.SkipLast(3).Last(), System.Globalization.CultureInfo.InvariantCulture);
                    workAreaRect = new Rect(left, top, width, height);
                    IsLeftTaskbar = (left > 0);
                }
                catch (SystemException) { }

                return workAreaRect;
            }
        }
    }
}
