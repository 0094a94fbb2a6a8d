/*
 * Supplies the application's named theme colours from one accent colour and a colour list picked
 * by theme. The static constructor sets a red accent with a light list, so every property returns
 * a colour even before Initialize is called. Initialize replaces the accent, the stored theme and
 * the list together. Each property reads the current list slot when it is accessed, so values
 * taken before a later Initialize call do not follow the switch. Several properties share one
 * slot, so a change to that slot's colour moves all of them at once.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Theme.Themes.SharedResources;
using Welletec.Pilot.Themes;
using Color = System.Windows.Media.Color;

namespace Welletec.Pilot.Theme.ColorScheme
{
    public static class ColorScheme
    {
        private static Color _accentColor;
        private static IColorList _colorList;
        private static ThemeNames _currentTheme;

        /// <summary>
        /// Sets no value for _currentTheme, so GetCurrentTheme returns the default value of
        /// ThemeNames until Initialize runs.
        /// </summary>
        static ColorScheme()
        {
            _accentColor = Colors.Red;
            _colorList = new LightColorList(_accentColor);
        }

        /// <summary>
        /// Only Jedi and Sith are mapped to a list. Jedi gets a light list and Sith a dark list,
        /// each built from the same accent.
        /// </summary>
        public static void Initialize(Color accent, ThemeNames theme = ThemeNames.Jedi)
        {
            _accentColor = accent;
            _currentTheme = theme;
            switch (theme)
            {
                case ThemeNames.Jedi:
                    _colorList = new LightColorList(accent);
                    break;
                case ThemeNames.Sith:
                    _colorList = new DarkColorList(accent);
                    break;
                default:
                    // By the time this throws, the accent and theme fields above have already been
                    // assigned.
                    throw new ArgumentOutOfRangeException(nameof(theme), theme, null);
            }
        }

        public static ThemeNames GetCurrentTheme()
        {
            return _currentTheme;
        }

        #region [ Controls ]

        /// <summary>
        /// Every property below is computed on each read from the list in place at that moment.
        /// Except for AccentColor and SelectedBackgroundHoverInactiveColor, they take their value
        /// from a numbered slot of that list.
        /// </summary>
        public static Color ButtonAccentColor => _colorList.Color11;
        /// <summary>
        /// Returns the stored accent directly rather than a list slot, so it is exactly the colour
        /// passed to Initialize.
        /// </summary>
        public static Color AccentColor => _accentColor;
        public static Color AccentHoverColor => _colorList.Color13;
        public static Color AccentPressedColor => _colorList.Color14;
        public static Color AccentHoverColor2 => _colorList.Color15;
        public static Color AccentPressedColor2 => _colorList.Color16;
        public static Color AccentPressedHoverColor2 => _colorList.Color17;
        /// <summary>
        /// Derived from the accent on every read through the Desaturate and Lighten extensions, not
        /// from the colour list, so it changes only with the accent.
        /// </summary>
        public static Color SelectedBackgroundHoverInactiveColor => AccentColor.Desaturate(100).Lighten(35);
        public static Color ToolBarBackgroundColor => _colorList.Color1;
        public static Color ToolBarHoverSelectedBackgroundColor => _colorList.Color2;
        public static Color ToolBarBorderColor => _colorList.Color41;
        public static Color ForegroundColor => _colorList.Color3;
        public static Color DisabledForegroundColor => _colorList.Color4;
        public static Color ReadOnlyForegroundColor => _colorList.Color5;
        public static Color BackgroundColor => _colorList.Color6;
        public static Color ControlPressedBackgroundColor => _colorList.Color7;
        /// <summary>
        /// Shares Color2 with ToolBarHoverSelectedBackgroundColor, and ScrollLineColor shares
        /// Color1 with the toolbar background the same way.
        /// </summary>
        public static Color ControlHoverBackgroundColor => _colorList.Color2;
        public static Color ControlNormalBackgroundColor => _colorList.Color9;
        /// <summary>
        /// Uses the same slot as ReadOnlyForegroundColor, so borders and read-only text always get
        /// the same colour.
        /// </summary>
        public static Color BorderNormalColor => _colorList.Color5;
        public static Color WindowHeaderColor => _colorList.Color37;
        public static Color WindowHeaderTabBackgroundColor => _colorList.Color19;
        public static Color WindowHeaderTabActiveBackgroundColor => _colorList.Color38;
        public static Color WindowHeaderTabHoverColor => _colorList.Color20;
        public static Color WindowHeaderTabPressedColor => _colorList.Color14;
        public static Color WindowHeaderDialogForegroundColor => _colorList.Color39;
        public static Color ScrollLineColor => _colorList.Color1;
        public static Color ScrollThumbColor => _colorList.Color23;
        public static Color ScrollThumbHoverColor => _colorList.Color24;
        public static Color ScrollThumbPressedColor => _colorList.Color25;
        public static Color VerticalNavigationBackgroundColor => _colorList.Color28;
        public static Color InfoPanelErrorLine => _colorList.Color29;
        public static Color InfoPanelErrorBackground => _colorList.Color30;
        public static Color InfoPanelInfoLine => _colorList.Color31;
        public static Color InfoPanelInfoBackground => _colorList.Color32;
        public static Color InfoPanelWarningLine => _colorList.Color33;
        public static Color InfoPanelWarningBackground => _colorList.Color34;
        public static Color InfoPanelSuccessLine => _colorList.Color47;
        public static Color InfoPanelSucessBackground => _colorList.Color48;
        public static Color GlyphColor => _colorList.Color40;
        public static Color GlyphFillAccentColor => _colorList.Color12;
        public static Color FrozenForegroundColor => _colorList.Color42;
        public static Color SelectedInputBorderColor => _colorList.Color49;
        public static Color HoverInputBorderColor => _colorList.Color50;
        public static Color FullscreenNavBackgroundColor => _colorList.Color43;
        public static Color FullscreenSelectedBackground => _colorList.Color44;
        public static Color FullscreenHoverBackground => _colorList.Color45;
        public static Color FullscreenSelectedBackgroundHover => _colorList.Color46;
        public static Color AnnotationNormalBackgroundColor => _colorList.Color36;
        /// <summary>
        /// Reuses Color28, the vertical navigation background, just as
        /// IncomingChatMessageBackground reuses Color9 from the normal control background.
        /// </summary>
        public static Color AnnotationOthersBackgroundColor => _colorList.Color28;
        public static Color IncomingChatMessageBackground => _colorList.Color9;
        public static Color OutgoingChatMessageBackground => _colorList.Color51;
        public static Color ShadowPressedColor => _colorList.Color52;

        #endregion

        /// <summary>
        /// Extension method that copies the alpha and RGB channels one for one. For example, A=128,
        /// R=10, G=20, B=30 becomes System.Drawing.Color.FromArgb(128, 10, 20, 30).
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color mediaColor)
        {
            return System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }
    }
}
