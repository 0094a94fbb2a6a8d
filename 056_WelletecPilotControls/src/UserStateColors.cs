/*
 * Turns a user-state colour value and a theme into a WPF Color. The public extension method asks
 * one shared factory for the scheme that belongs to the theme, then asks that scheme for the
 * colour. The factory holds a fixed dictionary with one scheme each for Light and Dark. Each
 * scheme is a fixed dictionary from state to colour.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Controls
{
    public static class UserStateColorExtensions
    {
        /// <summary>
        /// Built once when the class is first used and shared by every call, so the schemes and
        /// their dictionaries are not rebuilt on each lookup.
        /// </summary>
        private static readonly UserStateColorSchemeFactory Factory = new UserStateColorSchemeFactory();

        /// <summary>
        /// With no theme given, Light is used: for example, UserStateColors.Green.GetColor() gives
        /// ARGB (255,146,225,213), while GetColor(ThemeNames.Dark) gives (255,0,102,94).
        /// </summary>
        public static Color GetColor(this UserStateColors color, ThemeNames theme = ThemeNames.Light)
        {
            return Factory.GetStateColorSheme(theme).GetColor(color);
        }
    }

    internal class UserStateColorSchemeFactory
    {
        /// <summary>
        /// Only Light and Dark are keys, so any other ThemeNames value makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ThemeNames, IUserStateColorScheme> _colorShemes = 
            new Dictionary<ThemeNames,IUserStateColorScheme>
            {
                {ThemeNames.Light, new UserStateLightColorScheme()},
                {ThemeNames.Dark, new UserStateDarkColorScheme()}
            };

        public IUserStateColorScheme GetStateColorSheme(ThemeNames theme)
        {
            return _colorShemes[theme];
        }
    }

    internal class UserStateLightColorScheme : IUserStateColorScheme
    {
        /// <summary>
        /// All entries have alpha 255 except Transparent, and a state not listed here throws
        /// KeyNotFoundException in GetColor.
        /// </summary>
        private readonly Dictionary<UserStateColors, Color> _colors = new Dictionary<UserStateColors, Color>
        {
            {UserStateColors.Transparent, Colors.Transparent},
            {UserStateColors.Default, Color.FromArgb(255, 186, 186, 186)},
            {UserStateColors.LightGreen, Color.FromArgb(255, 183, 226, 129)},
            {UserStateColors.Green, Color.FromArgb(255, 146, 225, 213)},
            {UserStateColors.SkyBlue, Color.FromArgb(255, 166, 224, 252)},
            {UserStateColors.Magenta, Color.FromArgb(255, 255, 200, 234)},
            {UserStateColors.Orange, Color.FromArgb(255, 254, 159, 121)},
            {UserStateColors.Yellow, Color.FromArgb(255, 224, 195, 120)},
        };

        public Color GetColor(UserStateColors color)
        {
            return _colors[color];
        }

    }

    internal class UserStateDarkColorScheme : IUserStateColorScheme
    {
        /// <summary>
        /// Lists the same eight states as the light scheme.
        /// </summary>
        private readonly Dictionary<UserStateColors, Color> _colors = new Dictionary<UserStateColors, Color>
        {
            {UserStateColors.Transparent, Colors.Transparent},
            {UserStateColors.Default, Color.FromArgb(255, 77, 77, 77)},
            {UserStateColors.LightGreen, Color.FromArgb(255, 36, 101, 18)},
            {UserStateColors.Green, Color.FromArgb(255, 0, 102, 94)},
            {UserStateColors.SkyBlue, Color.FromArgb(255, 0, 80, 161)},
            {UserStateColors.Magenta, Color.FromArgb(255, 144, 0, 82)},
            {UserStateColors.Orange, Color.FromArgb(255, 142, 22, 0)},
            {UserStateColors.Yellow, Color.FromArgb(255, 85, 48, 0)},
        };

        public Color GetColor(UserStateColors color)
        {
            return _colors[color];
        }

    }

    internal interface IUserStateColorScheme
    {
        Color GetColor(UserStateColors color);
    }
}
