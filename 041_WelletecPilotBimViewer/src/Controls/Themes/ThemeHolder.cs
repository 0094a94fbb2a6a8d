/*
 * Holds the current theme name in one static, process-wide property with no change notification.
 */
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.BimViewer.Controls.Themes
{
    public class ThemeHolder
    {
        public static ThemeNames CurrentTheme { get; set; }
    }
}
