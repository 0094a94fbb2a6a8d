/*
 * Supplies the light theme's numbered colors through IColorList, with the accent given to the
 * constructor as the only state. Fixed colors come from FromArgb or from hex strings, which are
 * parsed again on every read. Accent-derived colors use the byte overloads of ColorMethods, mixing
 * the accent at that alpha over white for Lighten or over black for Darken.
 */
using System.Windows.Media;
using Welletec.Pilot.Theme.ColorScheme;

namespace Welletec.Pilot.Theme.Themes.SharedResources
{
    class LightColorList : IColorList
    {
        private readonly Color _accentColor;

        public LightColorList(Color accentColor)
        {
            _accentColor = accentColor;
        }

        public Color Color1
        {
            // The eight-digit string carries alpha first, so this is opaque light gray.
            get { return ColorMethods.FromHexString("#FFF2F2F2"); }
        }

        public Color Color2
        {
            // Alpha 30 black gives a light translucent shade instead of a solid gray.
            get { return Color.FromArgb(30, 0, 0, 0); }
        }

        public Color Color3
        {
            get { return ColorMethods.FromHexString("#FF000000"); }
        }

        public Color Color4
        {
            get { return Color.FromArgb(255, 184, 184, 184); }
        }

        public Color Color5
        {
            get { return Color.FromArgb(255, 98, 98, 98); }
        }

        public Color Color6
        {
            get { return ColorMethods.FromHexString("#FFFFFFFF"); }
        }

        public Color Color7
        {
            get { return Color.FromArgb(45, 0, 0, 0); }
        }

        public Color Color9
        {
            get { return Color.FromArgb(255, 230, 230, 230); }
        }

        public Color Color11
        {
            get { return _accentColor; }
        }

        public Color Color12
        {
            get { return _accentColor; }
        }

        public Color Color13
        {
            // 230 keeps most of the accent and darkens it slightly: a channel of 200 becomes
            // (230*200)>>8 = 179.
            get { return ColorMethods.Darken(_accentColor, 230); }
        }

        public Color Color14
        {
            get { return ColorMethods.Darken(_accentColor, 187); }
        }

        public Color Color15
        {
            // With only 42 parts of accent, a zero channel becomes (213*255)>>8 = 212, giving a
            // very pale tint.
            get { return ColorMethods.Lighten(_accentColor, 42); }
        }

        public Color Color16
        {
            get { return ColorMethods.Lighten(_accentColor, 90); }
        }

        public Color Color17
        {
            get { return ColorMethods.Lighten(_accentColor, 110); }
        }

        public Color Color19
        {
            // 200 stays close to the accent; a zero channel rises only to 54.
            get { return ColorMethods.Lighten(_accentColor, 200); }
        }

        public Color Color20
        {
            get { return ColorMethods.Lighten(_accentColor, 175); }
        }

        public Color Color23
        {
            get { return Color.FromArgb(255, 193, 193, 193); }
        }

        public Color Color24
        {
            get { return Color.FromArgb(255, 168, 168, 168); }
        }

        public Color Color25
        {
            get { return Color.FromArgb(255, 120, 120, 120); }
        }

        public Color Color28
        {
            get { return Color.FromArgb(255, 247, 247, 247); }
        }

        public Color Color29
        {
            get { return Color.FromArgb(255, 237, 153, 153); }
        }

        public Color Color30
        {
            get { return Color.FromArgb(255, 250, 229, 229); }
        }

        public Color Color31
        {
            get { return Color.FromArgb(255, 167, 228, 250); }
        }

        public Color Color32
        {
            get { return Color.FromArgb(255, 229, 247, 253); }
        }

        public Color Color33
        {
            get { return Color.FromArgb(255, 255, 217, 140); }
        }

        public Color Color34
        {
            get { return Color.FromArgb(255, 255, 242, 217); }
        }

        public Color Color35
        {
            get { return Color.FromArgb(255, 102, 102, 102); }
        }

        public Color Color36
        {
            get { return Color.FromArgb(255, 255, 245, 186); }
        }

        public Color Color37
        {
            get { return _accentColor; }
        }

        public Color Color38
        {
            get { return ColorMethods.FromHexString("#FFFFFFFF"); }
        }

        public Color Color39
        {
            get { return _accentColor; }
        }

        public Color Color40
        {
            get { return Color.FromArgb(255, 96, 97, 97); }
        }

        public Color Color41
        {
            get { return Color.FromArgb(255, 223, 223, 223); }
        }

        public Color Color42
        {
            get { return Color.FromArgb(255, 0, 122, 204); }
        }

        /// <summary>
        /// Dark translucent overlay with alpha 177, the same value as in the dark list.
        /// </summary>
        public Color Color43
        {
            get { return Color.FromArgb(177, 30, 30, 30); }
        }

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
        /// Color49, Color50 and Color52 use mid-range alphas, giving tints between the accent and
        /// white.
        /// </summary>
        public Color Color49
        {
            get { return ColorMethods.Lighten(_accentColor, 168); }
        }

        public Color Color50
        {
            get { return ColorMethods.Lighten(_accentColor, 155); }
        }

        public Color Color51
        {
            get { return Color.FromArgb(255, 238, 255, 193); }
        }

        public Color Color52
        {
            get { return ColorMethods.Lighten(_accentColor, 85); }
        }
    }
}
