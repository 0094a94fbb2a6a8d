/*
 * Derives a theme palette from one accent colour, which stays red until Initialize replaces it.
 * Each derived property is recomputed on every read by converting the accent to hue, saturation
 * and lightness, shifting saturation or lightness by percentage points, clamping, and converting
 * back to RGB. A change made through Initialize therefore shows in every later read. Desaturate
 * and Lighten each make a full round trip, so rounding to bytes happens between the two steps.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Themes
{
    public static class ColorScheme
    {
        private static Color accentColor = Colors.Red;

        public static void Initialize(Color accent)
        {
            accentColor = accent;
        }

        public static Color AccentColor => accentColor;

        /// <summary>
        /// Example with the default red (255,0,0): desaturating by 50 gives about (191,64,64).
        /// Lightening by 15 then moves L from 0.5 to 0.65, giving about (210,121,121).
        /// </summary>
        public static Color NormalBorderColor => Lighten(Desaturate(AccentColor, 50.0f), 15.0f);

        public static Color DarkenAccentColor => Darken(AccentColor, 10.0f);

        public static Color HoverBackgroundColor => Lighten(Desaturate(AccentColor, 20.0f), 40.0f);

        public static Color HoverBorderColor => Lighten(Desaturate(AccentColor, 25.0f), 15.0f);

        public static Color SelectedBackgroundColor => Lighten(Desaturate(AccentColor, 18.0f), 30.0f);

        public static Color SelectedBorderColor => Lighten(Desaturate(AccentColor, 18.0f), 13.0f);

        public static Color SelectedBackgroundHoverColor => Lighten(Desaturate(AccentColor, 28.0f), 25.0f);

        public static Color SelectedBackgroundHoverInactiveColor => Lighten(Desaturate(AccentColor, 100.0f), 35.0f);

        #region Color transformation methods

        /// <summary>
        /// The percent is in points on the 0 to 1 scale, so 15 adds 0.15 to L. Clamp keeps the
        /// result between 0 and 1, so lightening white stays white.
        /// </summary>
        private static Color Lighten(Color c, float percent)
        {
            var temp = Hsla.FromColor(c);
            temp.L += percent / 100.0f;
            temp.Clamp();
            return temp.ToColor();
        }

        /// <summary>
        /// Darkening by 10 subtracts 0.1 from L through the same path.
        /// </summary>
        private static Color Darken(Color c, float percent)
        {
            return Lighten(c, -percent);
        }

        private static Color Saturate(Color c, float percent)
        {
            var temp = Hsla.FromColor(c);
            temp.S += percent / 100.0f;
            temp.Clamp();
            return temp.ToColor();
        }

        /// <summary>
        /// Desaturating by 100 always drives S to 0, so the result is a gray of the same lightness.
        /// </summary>
        private static Color Desaturate(Color c, float percent)
        {
            return Saturate(c, -percent);
        }

        private static Color FadeIn(Color c, float percent)
        {
            var temp = Hsla.FromColor(c);
            temp.A += percent / 100.0f;
            temp.Clamp();
            return temp.ToColor();
        }

        private static Color FadeOut(Color c, float percent)
        {
            return FadeIn(c, -percent);
        }

        private static Color Spin(Color c, float percent)
        {
            var temp = Hsla.FromColor(c);
            var result = (temp.H + percent) % 360.0f;
            if (result < 0)
            {
                result = 360.0f + result;
            }
            temp.H = result;
            return temp.ToColor();
        }

        private static Color Rgba(byte r, byte g, byte b, byte a)
        {
            return new Color { R = r, G = g, B = b, A = a };
        }

        private static Color Rgba(byte r, byte g, byte b)
        {
            return new Color { R = r, G = g, B = b, ScA = 1.0f };
        }

        /// <summary>
        /// Working form of a colour: H is in sixths of the hue circle (about -1 to 5, see
        /// FromColor), and S, L and A are fractions from 0 to 1.
        /// </summary>
        private class Hsla
        {
            public float H { get; set; }
            public float S { get; set; }
            public float L { get; set; }
            public float A { get; set; }

            /// <summary>
            /// Clamp all values to within legal range
            /// </summary>
            public void Clamp()
            {
                // Only S, L and A are limited; H is left as is because ToColor wraps it.
                if (S > 1.0f)
                {
                    S = 1.0f;
                }

                if (S < 0.0f)
                {
                    S = 0.0f;
                }

                if (L > 1.0f)
                {
                    L = 1.0f;
                }

                if (L < 0.0f)
                {
                    L = 0.0f;
                }

                if (A > 1.0f)
                {
                    A = 1.0f;
                }

                if (A < 0.0f)
                {
                    A = 0.0f;
                }
            }

            public void ClampH()
            {
                if (H > 1.0f)
                {
                    H = 1.0f;
                }
            }

            public static Hsla FromColor(Color c)
            {
                c.Clamp();
                float r = c.R / 255.0f;
                float g = c.G / 255.0f;
                float b = c.B / 255.0f;

                float min = Math.Min(Math.Min(r, g), b);
                float max = Math.Max(Math.Max(r, g), b);

                float delta = max - min;

                float h = 0.0f;
                float s = 0.0f;
                // Lightness is the mean of the strongest and weakest channel, e.g. (191,64,64)
                // gives 0.5.
                float l = (float)((max + min) / 2.0f);

                // Equal channels mean a gray, so hue and saturation stay 0.
                if (delta != 0)
                {
                    // Saturation is the channel spread divided by max+min for dark colours and by
                    // 2-max-min for light ones, so it stays within 0 to 1 in both cases.
                    if (l < 0.5f)
                    {
                        s = (float)(delta / (max + min));
                    }
                    else
                    {
                        s = (float)(delta / (2.0f - max - min));
                    }

                    // Hue in sextants from the strongest channel: red gives (g-b)/delta in -1..1,
                    // green adds 2, blue adds 4. Pure blue is 4 and magenta is -1.
                    if (r == max)
                    {
                        h = (g - b) / delta;
                    }
                    else if (g == max)
                    {
                        h = 2.0f + (b - r) / delta;
                    }
                    else if (b == max)
                    {
                        h = 4.0f + (r - g) / delta;
                    }
                }

                // Alpha is carried over from the scRGB alpha, so the round trip keeps
                // transparency.
                return new Hsla { A = c.ScA, H = h, S = s, L = l };
            }

            public Color ToColor()
            {
                byte r, g, b;

                // With no saturation all three channels equal L scaled to 0..255, e.g. L 0.65
                // gives 166.
                if (S == 0.0f)
                {
                    r = (byte)Math.Round(L * 255.0);
                    g = (byte)Math.Round(L * 255.0);
                    b = (byte)Math.Round(L * 255.0);
                }
                else
                {
                    double t1, t2;
                    // Dividing by 6 turns sextants into a fraction of the circle. Red, green and
                    // blue are then read at offsets of +1/3, 0 and -1/3.
                    double th = H / 6.0d;

                    if (L < 0.5d)
                    {
                        // t2 is the upper and t1 the lower channel level; for L 0.65 and S 0.5, t2
                        // is 0.825 and t1 is 0.475.
                        t2 = L * (1d + S);
                    }
                    else
                    {
                        t2 = (L + S) - (L * S);
                    }

                    t1 = 2d * L - t2;

                    double tr, tg, tb;
                    tr = th + (1.0d / 3.0d);
                    tg = th;
                    tb = th - (1.0d / 3.0d);

                    tr = ColorCalc(tr, t1, t2);
                    tg = ColorCalc(tg, t1, t2);
                    tb = ColorCalc(tb, t1, t2);
                    r = (byte)Math.Round(tr * 255d);
                    g = (byte)Math.Round(tg * 255d);
                    b = (byte)Math.Round(tb * 255d);
                }

                return new Color { R = r, G = g, B = b, ScA = A };
            }

            /// <summary>
            /// Piecewise channel curve over the hue position: rising from t1 to t2 up to 1/6, flat
            /// at t2 up to 1/2, falling back to t1 by 2/3, then t1. A single wrap suffices because
            /// positions stay between -1/2 and 7/6.
            /// </summary>
            private static double ColorCalc(double c, double t1, double t2)
            {
                if (c < 0) c += 1d;
                if (c > 1) c -= 1d;
                if (6.0d * c < 1.0d) return t1 + (t2 - t1) * 6.0d * c;
                if (2.0d * c < 1.0d) return t2;
                if (3.0d * c < 2.0d) return t1 + (t2 - t1) * ((2.0d / 3.0d) - c) * 6.0d;
                return t1;
            }

            private static float Hue(float h, float m1, float m2)
            {
                h = (h < 0.0f) ? h + 1.0f : ((h > 1.0f) ? h - 1.0f : h);
                if (h * 6.0f < 1.0f)
                {
                    return m1 + (m2 - m1) * h * 6.0f;
                }

                if (h * 2.0f < 1.0f)
                {
                    return m2;
                }

                if (h * 3.0f < 2.0f)
                {
                    return m1 + (m2 - m1) * ((2.0f / 3.0f) - h) * 6.0f;
                }

                return m1;
            }

            public static float Max(float r, float g, float b)
            {
                if (r >= g && r >= b)
                {
                    return r;
                }

                if (g >= r && g >= b)
                {
                    return g;
                }

                return b;
            }

            public static float Min(float r, float g, float b)
            {
                if (r < g && r < b)
                {
                    return r;
                }

                if (g < r && g < b)
                {
                    return g;
                }

                return b;
            }

            public static bool Equal(float a, float b)
            {
                return Math.Abs(a - b) < Single.Epsilon;
            }
        }

        #endregion
    }
}
