/*
 * Maps the application's current color theme to a DevExpress default skin, with one skin for the
 * light theme and one for the dark theme.
 */
using DevExpress.LookAndFeel;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Reports.DevExpress
{
    static class DevExpressTheme
    {
        public static void Apply()
        {
            // Any other theme value leaves the current skin as it is.
            switch (ColorScheme.GetCurrentTheme())
            {
                case ThemeNames.Light:
                    UserLookAndFeel.Default.SkinName = "Office 2013";
                    break;
                case ThemeNames.Dark:
                    UserLookAndFeel.Default.SkinName = "Visual Studio 2013 Dark";
                    break;
            }
        }
    }
}
