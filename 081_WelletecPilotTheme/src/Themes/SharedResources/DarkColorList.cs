/*
 * Supplies the dark theme's numbered colors through IColorList. Some are fixed grays, whites and
 * status colors; others come from the accent color passed to the constructor, which is the only
 * state. The integer arguments to Darken and Lighten fit in a byte, so they bind to the byte
 * overloads. Those mix the accent at that alpha over black or white. Every getter builds its color
 * afresh on each read.
 */
using System.Windows.Media;
using Welletec.Pilot.Theme.ColorScheme;

namespace Welletec.Pilot.Theme.Themes.SharedResources
{
    /// <summary>
    /// Nothing here checks the accent color; a translucent accent is used as given where returned
    /// directly, and is made opaque where it goes through Darken or Lighten.
    /// </summary>
    class DarkColorList : IColorList
    {
        private readonly Color _accentColor;

        public DarkColorList(Color accentColor)
        {
            _accentColor = accentColor;
        }

        public Color Color1
        {
            get { return Color.FromArgb(255, 51, 51, 51); }
        }

        /// <summary>
        /// Alpha 45 makes this a faint white wash over the dark surfaces rather than a solid color.
        /// </summary>
        public Color Color2
        {
            get { return Color.FromArgb(45, 255, 255, 255); }
        }

        public Color Color3
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        public Color Color4
        {
            get { return Color.FromArgb(255, 82, 82, 82); }
        }

        public Color Color5
        {
            get { return Color.FromArgb(255, 168, 168, 168); }
        }

        public Color Color6
        {
            get { return Color.FromArgb(255, 30, 30, 30); }
        }

        public Color Color7
        {
            get { return Color.FromArgb(70, 255, 255, 255); }
        }

        public Color Color9
        {
            get { return Color.FromArgb(255, 51, 51, 51); }
        }

        /// <summary>
        /// A higher alpha keeps more of the accent. 153 over black maps a channel of 200 to
        /// (153*200)&gt;&gt;8 = 119.
        /// </summary>
        public Color Color11
        {
            get { return ColorMethods.Darken(_accentColor, 153); }
        }

        public Color Color12
        {
            get { return _accentColor; }
        }

        public Color Color13
        {
            get { return _accentColor; }
        }

        /// <summary>
        /// At 188 the accent dominates, with about a quarter of white mixed in; a zero channel
        /// becomes 66.
        /// </summary>
        public Color Color14
        {
            get { return ColorMethods.Lighten(_accentColor, 188); }
        }

        public Color Color15
        {
            get { return ColorMethods.Darken(_accentColor, 80); }
        }

        public Color Color16
        {
            get { return ColorMethods.Darken(_accentColor, 125); }
        }

        public Color Color17
        {
            get { return ColorMethods.Darken(_accentColor, 135); }
        }

        /// <summary>
        /// Reads Color9, so both colors change together if Color9 changes.
        /// </summary>
        public Color Color19
        {
            get { return Color9; }
        }

        public Color Color20
        {
            get { return Color.FromArgb(255, 71, 71, 71); }
        }

        public Color Color23
        {
            get { return Color.FromArgb(255, 91, 91, 91); }
        }

        public Color Color24
        {
            get { return Color.FromArgb(255, 128, 128, 128); }
        }

        public Color Color25
        {
            get { return Color.FromArgb(255, 178, 178, 178); }
        }

        public Color Color28
        {
            get { return Color.FromArgb(255, 40, 40, 40); }
        }

        public Color Color29
        {
            get { return Color.FromArgb(255, 234, 93, 93); }
        }

        public Color Color30
        {
            get { return Color.FromArgb(255, 237, 153, 153); }
        }

        public Color Color31
        {
            get { return Color.FromArgb(255, 93, 199, 234); }
        }

        public Color Color32
        {
            get { return Color.FromArgb(255, 167, 228, 250); }
        }

        public Color Color33
        {
            get { return Color.FromArgb(255, 237, 189, 94); }
        }

        public Color Color34
        {
            get { return Color.FromArgb(255, 255, 217, 140); }
        }

        public Color Color35
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        /// <summary>
        /// Color36 and Color37 both defer to Color6.
        /// </summary>
        public Color Color36
        {
            get { return Color6; }
        }

        public Color Color37
        {
            get { return Color6; }
        }

        public Color Color38
        {
            get { return _accentColor; }
        }

        public Color Color39
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        public Color Color40
        {
            get { return Color.FromArgb(255, 240, 240, 240); }
        }

        public Color Color41
        {
            get { return Color.FromArgb(255, 72, 72, 72); }
        }

        public Color Color42
        {
            get { return Color.FromArgb(255, 61, 156, 214); }
        }

        public Color Color43
        {
            get { return Color.FromArgb(177, 30, 30, 30); }
        }

        /// <summary>
        /// Computes the same values as Color15 through Color17 for the same accent.
        /// </summary>
        public Color Color44
        {
            get { return ColorMethods.Darken(_accentColor, 80); }
        }

        public Color Color45
        {
            get { return ColorMethods.Darken(_accentColor, 125); }
        }

        public Color Color46
        {
            get { return ColorMethods.Darken(_accentColor, 135); }
        }

        public Color Color47
        {
            get { return Color.FromArgb(255, 0, 148, 0); }
        }

        public Color Color48
        {
            get { return Color.FromArgb(255, 146, 255, 182); }
        }

        /// <summary>
        /// 235 keeps nearly all of the accent: a channel of 200 becomes (235*200)&gt;&gt;8 = 183.
        /// </summary>
        public Color Color49
        {
            get { return ColorMethods.Darken(_accentColor, 235); }
        }

        public Color Color50
        {
            get { return ColorMethods.Darken(_accentColor, 210); }
        }

        public Color Color51
        {
            get { return Color.FromArgb(70, 255, 255, 255); }
        }

        /// <summary>
        /// An alpha of only 50 makes this mostly white: a zero channel becomes (205*255)&gt;&gt;8 =
        /// 204.
        /// </summary>
        public Color Color52
        {
            get { return ColorMethods.Lighten(_accentColor, 50); }
        }
    }
}
