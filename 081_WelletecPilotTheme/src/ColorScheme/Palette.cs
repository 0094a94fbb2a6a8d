/*
 * Fixed named colors for the theme, each given full alpha 255 and built once as static readonly
 * fields when the type is first used.
 */
using System.Windows.Media;

namespace Welletec.Pilot.Theme.ColorScheme
{
    public static class Palette
    {
        /// <summary>
        /// FromArgb takes alpha first and then red, green and blue, so Yellow1 below is RGB
        /// (255,255,214).
        /// </summary>
        public static readonly Color White = Color.FromArgb(255, 255, 255, 255);
        public static readonly Color Grey1 = Color.FromArgb(255, 223, 223, 223);
        public static readonly Color Grey2 = Color.FromArgb(255, 239, 239, 239);
        public static readonly Color Grey4 = Color.FromArgb(255, 102, 102, 102);
        public static readonly Color Grey5 = Color.FromArgb(255, 221, 221, 221);
        public static readonly Color Grey8 = Color.FromArgb(255, 204, 204, 204);
        public static readonly Color Yellow1 = Color.FromArgb(255, 255, 255, 214);
        public static readonly Color Black = Color.FromArgb(255, 0, 0, 0);
        public static readonly Color Red2 = Color.FromArgb(255, 204, 63, 63);
        public static readonly Color Orange1 = Color.FromArgb(255, 251, 179, 66);
        public static readonly Color Blue1 = Color.FromArgb(255, 0, 176, 240);
        public static readonly Color Red1 = Color.FromArgb(255, 223, 78, 78);
        public static readonly Color Green1 = Color.FromArgb(255, 138, 189, 119);
    }
}
