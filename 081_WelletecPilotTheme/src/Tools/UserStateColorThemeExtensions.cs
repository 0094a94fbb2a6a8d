/*
 * Resolves a user state color in one call: the theme selects the scheme, then the scheme returns
 * the color for the state index.
 */
using System.Windows.Media;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Theme.Tools
{
    public static class UserStateColorThemeExtensions
    {
        /// <summary>
        /// A single factory is shared by all calls, so both scheme instances are created only once.
        /// </summary>
        private static readonly UserStateColorSchemeFactory Factory = new UserStateColorSchemeFactory();

        public static Color GetColor(int stateColor, ThemeNames theme)
        {
            return Factory.GetStateColorSheme(theme).GetColor(stateColor);
        }
    }
}
