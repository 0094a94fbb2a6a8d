/*
 * Adjusts and converts WPF colors with several separate toolsets. One set turns a color into the
 * nested Hsla form, shifts lightness, saturation, alpha or hue by a percentage or degree amount,
 * clamps, and turns it back into RGB. A second set converts to and from the Hsv struct. A third
 * set mixes a color at a given byte alpha over white or black through AlphaBlend. The rest parses
 * HTML-style color strings and formats "#RRGGBB" or "RGB(r,g,b)" text.
 */
using System;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.ColorScheme
{
    public static class ColorMethods
    {
        /// <summary>
        /// Mutable working form of a color in which H is in sextants, one unit per 60 degrees. S, L
        /// and A are fractions that Clamp keeps within 0..1.
        /// </summary>
        class Hsla
        {
            public float H
            {
                get;
                set;
            }
            public float S
            {
                get;
                set;
            }
            public float L
            {
                get;
                set;
            }
            public float A
            {
                get;
                set;
            }

            /// <summary>
            /// Leaves H alone; Spin wraps hue itself, and ToColor's ColorCalc tolerates hue outside
            /// 0..1 of a turn.
            /// </summary>
            public void Clamp()
            {
                if (S > 1) S = 1;
                if (L > 1) L = 1;
                if (A > 1) A = 1;
                if (S < 0) S = 0;
                if (L < 0) L = 0;
                if (A < 0) A = 0;
            }

            public void ClampH()
            {
                if (H > 1) H = 1;
            }

            /// <summary>
            /// Scales each byte channel to 0..1 and takes L as the midpoint of the largest and
            /// smallest channel. Example: r=1, g=0.5, b=0 gives l=0.5, s=1/(2-1)=1, and h=0.5
            /// sextant, which is 30 degrees.
            /// </summary>
            public static Hsla FromColor(Color c)
            {
                c.Clamp();

                float r = c.R / 255.0f;
                float g = c.G / 255.0f;
                float b = c.B / 255.0f;

                float min = Math.Min(Math.Min(r, g), b);
                float max = Math.Max(Math.Max(r, g), b);
                float delta = max - min;

                float h = 0;
                float s = 0;
                float l = (float)((max + min) / 2.0f);

                // A gray (delta 0) keeps h and s at 0, which also avoids dividing by zero below.
                if (delta != 0)
                {
                    if (l < .5f)
                    {
                        s = (float)(delta / (max + min));
                    }
                    else
                    {
                        s = (float)(delta / (2.0f - max - min));
                    }

                    // This branch yields a negative h when blue exceeds green, for example -0.5
                    // for -30 degrees.
                    if (r == max)
                    {
                        h = (g - b) / delta;
                    }
                    else if (g == max)
                    {
                        h = 2f + (b - r) / delta;
                    }
                    else if (b == max)
                    {
                        h = 4f + (r - g) / delta;
                    }
                }
                return new Hsla {A = c.ScA, H = h, S = s, L = l};
            }


            /// <summary>
            /// Inverse of FromColor. t2 and t1 are the upper and lower channel levels, and each
            /// channel samples the hue offset by a third of a turn. Example: H=0.5, S=1, L=0.5
            /// gives t2=1 and t1=0; red samples 5/12 and gets 255, green samples 1/12 and gets 128,
            /// and blue samples -1/4, wraps to 0.75 and gets 0.
            /// </summary>
            public Color ToColor()
            {
                byte r, g, b;
                if (S == 0)
                {
                    r = (byte) Math.Round(L * 255.0);
                    g = (byte)Math.Round(L * 255.0);
                    b = (byte)Math.Round(L * 255.0);
                }
                else
                {
                    double h = H / 6.0;
                    double t2, t1;

                    if (this.L < 0.5)
                    {
                        t2 = this.L * (1.0 + this.S);
                    }
                    else
                    {
                        t2 = (this.L + this.S) - (this.L * this.S);
                    }

                    t1 = 2.0 * this.L - t2;

                    double tr = h + (1.0/3.0);
                    double tg = h;
                    double tb = h - (1.0/3.0);

                    tr = ColorCalc(tr, t1, t2);
                    tg = ColorCalc(tg, t1, t2);
                    double tb1 = ColorCalc(tb, t1, t2);

                    r = (byte) Math.Round(tr * 255);
                    g = (byte) Math.Round(tg * 255);
                    b = (byte) Math.Round(tb1 * 255);
                }
                return new Color{R = r, G = g, B = b, ScA = A};
            }

            /// <summary>
            /// Wraps c into 0..1 once. The channel then ramps from t1 to t2 over the first sixth,
            /// holds t2 until one half, ramps back down until two thirds, and is t1 afterwards.
            /// </summary>
            static double ColorCalc(double c, double t1, double t2)
            {
                if (c < 0) c += 1.0;
                if (c > 1) c -= 1.0;
                if (6.0 * c < 1.0) return t1 + (t2 - t1) * 6.0 * c;
                if (2.0 * c < 1.0) return t2;
                if (3.0 * c < 2.0) return t1 + (t2 - t1) * ((2.0 / 3.0) - c) * 6.0;

                return t1;
            }

            static float Hue(float h, float m1, float m2)
            {
                h = (h < 0) ? h + 1 : (h > 1) ? h - 1 : h;
                if (h * 6 < 1) return m1 + (m2 - m1) * h * 6;
                if (h * 2 < 1) return m2;
                if (h * 3 < 2) return m1 + (m2 - m1) * (2 / 3.0f - h) * 6;
                return m1;
            }

            static public float Max(float r, float g, float b)
            {
                if (r >= g)
                {
                    if (r >= b)
                    {
                        return r;
                    }
                }

                if (g >= r)
                {
                    if (g >= b)
                    {
                        return g;
                    }
                }

                return b;
            }

            static public float Min(float r, float g, float b)
            {
                if (r < g)
                {
                    if (r < b)
                    {
                        return r;
                    }
                }

                if (g < r)
                {
                    if (g < b)
                    {
                        return g;
                    }
                }

                return b;
            }

            /// <summary>
            /// float.Epsilon is the smallest positive float, so this is true only for practically
            /// identical values.
            /// </summary>
            static public bool Equal(float a, float b)
            {
                return Math.Abs(a - b) < float.Epsilon;
            }
        }

        /// <summary>
        /// percent is in points of lightness, so 10 adds 0.1 to L. Clamp then caps the result, so
        /// 100 on any color gives white.
        /// </summary>
        public static Color Lighten(this Color c, float percent)
        {
            Hsla hsla = Hsla.FromColor(c);
            hsla.L += (percent / 100);
            hsla.Clamp();
            return hsla.ToColor();
        }

        public static Color Darken(Color c, float percent)
        {
            return Lighten(c, -percent);
        }

        /// <summary>
        /// Adds percent/100 to S before Clamp, so -100 yields a gray of the same lightness.
        /// </summary>
        public static Color Saturate(Color c, float percent)
        {
            Hsla hsla = Hsla.FromColor(c);
            hsla.S += (percent / 100);
            hsla.Clamp();
            return hsla.ToColor();
        }

        public static Color Desaturate(this Color c, float percent)
        {
            return Saturate(c, -percent);
        }

        /// <summary>
        /// Adds percent/100 to alpha, for example 50 turns an alpha of 0.5 into fully opaque.
        /// </summary>
        public static Color FadeIn(Color c, float percent)
        {
            Hsla hsla = Hsla.FromColor(c);
            hsla.A += (percent / 100);
            hsla.Clamp();
            return hsla.ToColor();
        }

        public static Color FadeOut(Color c, float percent)
        {
            return FadeIn(c, -percent);
        }

        /// <summary>
        /// The amount is in degrees. Hue is turned into degrees, shifted, reduced modulo 360, and
        /// made non-negative, because C# % keeps the sign of the dividend. Example: H=0.5 (30
        /// degrees) spun by -60 gives -30, which becomes 330, so H=5.5.
        /// </summary>
        public static Color Spin(Color c, float percent)
        {
            Hsla hsla = Hsla.FromColor(c);
            float hue = (hsla.H * 60 + percent) % 360;
            hsla.H = (hue < 0 ? 360 + hue : hue) / 60;
            return hsla.ToColor();
        }

        /// <summary>
        /// Same rotation as Spin, but a byte amount only rotates forward by 0..255 degrees.
        /// </summary>
        public static Color Spin_(Color c, byte value)
        {
            Hsla hsla = Hsla.FromColor(c);
            float hue = (hsla.H * 60 + value) % 360;
            hsla.H = (hue < 0 ? 360 + hue : hue) / 60;
            return hsla.ToColor();
        }

        /// <summary>
        /// As ToHsv fills it: H in degrees 0..360, and S and V as fractions 0..1.
        /// </summary>
        public struct Hsv
        {
            private double _h;
            private double _s;
            private double _v;

            public Hsv(double h, double s, double v)
            {
                this._h = h;
                this._s = s;
                this._v = v;
            }

            public double H
            {
                get
                {
                    return this._h;
                }
                set
                {
                    this._h = value;
                }
            }
            public double S
            {
                get
                {
                    return this._s;
                }
                set
                {
                    this._s = value;
                }
            }
            public double V
            {
                get
                {
                    return this._v;
                }
                set
                {
                    this._v = value;
                }
            }

            public bool Equals(Hsv hsv)
            {
                return this.H == hsv.H && this.S == hsv.S && this.V == hsv.V;
            }

            /// <summary>
            /// Clamps to 0..360 rather than wrapping, so 350 plus 20 gives 360.
            /// </summary>
            public void AddDeltaToH(double delta)
            {
                double rawH = this.H + delta;
                this.H = rawH;
                if (rawH > 360.0)
                    this.H = 360.0;
                if (rawH < 0)
                    this.H = 0;
            }
        }

        /// <summary>
        /// Works on raw byte channels; only V is scaled by 255. Example: (255,128,0) gives s=1,
        /// h=(128/255)*60, about 30.1 degrees, and V=1.
        /// </summary>
        public static Hsv ToHsv(Color color)
        {
            double h = 0;
            double s, min, max, d;
            min = Math.Min((double)color.R, Math.Min((double)color.G, (double)color.B));
            max = Math.Max((double)color.R, Math.Max((double)color.G, (double)color.B));
            d = max - min;
            // Black would otherwise divide by zero.
            if (max == 0.0)
            {
                s = 0.0;
            }
            else
            {
                s = d / max;
            }
            if (s == 0.0)
            {
                h = 0.0;
            }
            else
            {
                if (color.R == max)
                {
                    h = ((double)color.G - (double)color.B) / d;
                }
                else
                {
                    if (color.G == max)
                    {
                        h = (double)2 + ((double)color.B - (double)color.R) / d;
                    }
                    else
                    {
                        if (color.B == max)
                        {
                            h = (double)4 + ((double)color.R - (double)color.G) / d;
                        }
                    }
                }

                h *= 60;
                if (h < 0.0)
                {
                    h += 360;
                }
            }
            return new Hsv(h, s, (max / 255.0));
        }

        /// <summary>
        /// i picks the 60-degree sector and f is the position inside it. Convert.ToByte rounds half
        /// to even and throws OverflowException outside 0..255, so V and S must lie in 0..1.
        /// Example: h=30, s=1, v=1 gives i=0 and f=0.5, with value 255, p 0, and t 128.
        /// </summary>
        public static Color ToColor(Hsv hsv)
        {
            double h = hsv.H;
            double v = hsv.V;
            double s = hsv.S;

            // A hue of 360 gives 6 % 6 = 0 with f=0, the same result as 0 degrees.
            int i = Convert.ToInt32(Math.Floor(h / 60)) % 6;
            double f = (h / 60) - Math.Floor(h / 60);
            double valueValue = v * 255;
            byte value = Convert.ToByte(valueValue);
            byte p = Convert.ToByte(valueValue * (1 - s));
            byte q = Convert.ToByte(valueValue * (1 - (f * s)));
            byte t = Convert.ToByte(valueValue * (1 - ((1 - f) * s)));

            // Each sector assigns value, p, q and t to different channels. Alpha is always 255
            // here, whatever the input.
            if (i == 0)
                return Color.FromArgb(255, value, t, p);
            if (i == 1)
                return Color.FromArgb(255, q, value, p);
            if (i == 2)
                return Color.FromArgb(255, p, value, t);
            if (i == 3)
                return Color.FromArgb(255, p, q, value);
            if (i == 4)
                return Color.FromArgb(255, t, p, value);
            else
                return Color.FromArgb(255, value, p, q);
        }

        private static Color Rgba(byte r, byte g, byte b, byte a)
        {
            return new Color
            {
                R = r,
                G = g,
                B = b,
                A = a,
            };
        }

        /// <summary>
        /// Setting ScA to 1 makes the color fully opaque.
        /// </summary>
        private static Color Rgba(byte r, byte g, byte b)
        {
            return new Color
            {
                R = r,
                G = g,
                B = b,
                ScA = 1,
            };
        }

        /// <summary>
        /// alpha is the weight of the color against white, so lower values are paler. Example:
        /// alpha 188 on a zero channel gives (67*255)&gt;&gt;8 = 66.
        /// </summary>
        public static Color Lighten(Color foreGround, byte alpha)
        {
            Color newBlend = Color.FromRgb(foreGround.R, foreGround.G, foreGround.B);
            newBlend.A = alpha;
            return AlphaBlend(newBlend, Colors.White);            
        }

        public static Color Darken(Color foreGround, byte alpha)
        {
            Color newBlend = Color.FromRgb(foreGround.R, foreGround.G, foreGround.B);
            newBlend.A = alpha;
            return AlphaBlend(newBlend, Colors.Black);
        }

        /// <summary>
        /// The early returns skip mixing when either side is fully transparent or the foreground is
        /// opaque. Otherwise each channel is alpha-weighted and shifted right by 8. Example: alpha
        /// 153 with a blue of 200 over black gives 30600&gt;&gt;8 = 119. The mixed result comes
        /// from FromRgb, so it is opaque.
        /// </summary>
        private static Color AlphaBlend(Color foreGround, Color backGround)
        {
            if (foreGround.A == 0) return backGround;
            if (backGround.A == 0) return foreGround;
            if (foreGround.A == 255) return foreGround;

            int a = Convert.ToInt32(foreGround.A);
            int blend = (a*foreGround.B + (255 - a)*backGround.B) >> 8;
            int green = (a*foreGround.G + (255 - a)*backGround.G) >> 8;
            int red = (a*foreGround.R + (255 - a)*backGround.R) >> 8;
            byte alpha = foreGround.A;

            if (backGround.A == 255)
                alpha = 255;

            if (alpha > 255) alpha = 255;
            if (red > 255) red = 255;
            if (green > 255) green = 255;
            if (blend > 255) blend = 255;

            return Color.FromRgb((byte)Math.Abs(red), (byte)Math.Abs(green), (byte)Math.Abs(blend));
        }

        /// <summary>
        /// System.Drawing parses the HTML-style text, and ConvertToMediaColor copies all four
        /// channels into a WPF color.
        /// </summary>
        public static Color FromHexString(string hexString)
        {
            return ConvertToMediaColor(System.Drawing.ColorTranslator.FromHtml(hexString));
        }

        /// <summary>
        /// Alpha is dropped and each channel is written as two uppercase hex digits, for example
        /// (0,176,240) becomes "#00B0F0".
        /// </summary>
        public static string ToHex(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
        /// <summary>
        /// Produces text such as "RGB(0,176,240)", again without alpha.
        /// </summary>
        public static string ToRgb(Color c)
        {
            return "RGB(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }

        private static Color ConvertToMediaColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
