/*
 * Colour utilities for WPF. They shift a Color or solid brush lighter or darker, and convert
 * between Color and packed 32-bit integers. FromRgb and ToIntRgb are built so that opaque colours
 * travel as plain RGB values while other colours keep their alpha byte.
 */
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender
{
    static class ColorHelper
    {
        /// <summary>
        /// A negative factor scales each channel toward 0, and a positive one moves it toward 255.
        /// For example, 0.5 on R=100 gives (155*0.5)+100=177.5, which the byte cast truncates to
        /// 177, and -0.25 on R=200 gives 200*0.75=150. Factors from -1 to 1 keep every channel
        /// within 0..255, and alpha is kept.
        /// </summary>
        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            var red = (float)color.R;
            var green = (float)color.G;
            var blue = (float)color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }

        public static Color FromRgb(int colorValue)
        {
            uint argb = (uint)colorValue;
            byte alpha = (byte)(argb >> 24 & 255U);
            // A zero top byte with a value from 1 to 0xFFFFFF means opaque RGB, so 0x00FF0000
            // gives opaque red. Zero itself and negative ints take the ARGB branch, so 0 becomes
            // fully transparent black.
            if (alpha == 0 && colorValue > 0 && colorValue < 16777216)
            {
                byte red = (byte)(argb >> 16 & 255U);
                byte green = (byte)(argb >> 8 & 255U);
                byte blue = (byte)(argb & 255U);
                return Color.FromRgb(red, green, blue);
            }
            else
            {
                byte red = (byte)(argb >> 16 & 255U);
                byte green = (byte)(argb >> 8 & 255U);
                byte blue = (byte)(argb & 255U);
                return Color.FromArgb(alpha, red, green, blue);
            }
        }

        public static int ToIntRgb(this Color color)
        {
            int rgb = color.A << 24 | color.R << 16 | color.G << 8 | color.B;
            // Opaque colours other than black drop the alpha byte so they round-trip through FromRgb
            // as plain RGB values; opaque black keeps it, since 0 would read as transparent.
            if (color.A == 255 && (rgb & 0x00ffffff) != 0)
                rgb &= 0x00ffffff;
            return rgb;
        }

        /// <summary>
        /// Only SolidColorBrush is handled: any other brush makes the as-cast yield null and
        /// reading Color throws NullReferenceException.
        /// </summary>
        public static Brush ChageBrush(Brush brush, float correctionFactor)
        {
            var color = (brush as SolidColorBrush).Color;
            color = ChangeColorBrightness(color, correctionFactor);
            return new SolidColorBrush(color);
        }
    }
}
