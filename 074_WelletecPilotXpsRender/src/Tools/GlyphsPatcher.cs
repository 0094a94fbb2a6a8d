using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Works out a Glyphs element's RenderTransform for XpsPatcher: text whose em size, through the
    /// glyph's own transform and the enclosing ones, comes out under one unit is scaled up about
    /// its origin to one unit, so it stays readable; other text keeps its transform.
    /// </summary>
    internal static class GlyphsPatcher
    {
        private const double MinRenderedEmSize = 1.0;

        /// <summary>
        /// transforms: the comma-split RenderTransform values of the enclosing elements, outermost
        /// first, and the glyph's own last. Returns the glyph's own transform, patched or as it was.
        /// </summary>
        public static string[] PatchFontSize(List<string[]> transforms, double fontSize)
        {
            var own = transforms[transforms.Count - 1];
            var matrices = transforms.Select(Parse).ToList();
            if (matrices.Any(m => m == null) || fontSize <= 0)
                return own;

            // The glyph's own transform applies first, then each enclosing one, innermost first.
            var total = Identity();
            for (var i = matrices.Count - 1; i >= 0; i--)
                total = Multiply(total, matrices[i]);

            var scale = Math.Sqrt(Math.Abs(total[0] * total[3] - total[1] * total[2]));
            var rendered = fontSize * scale;
            if (double.IsNaN(rendered) || double.IsInfinity(rendered) || rendered <= 0 || rendered >= MinRenderedEmSize)
                return own;

            var factor = MinRenderedEmSize / rendered;
            var glyph = matrices[matrices.Count - 1];
            return new[]
            {
                Format(glyph[0] * factor), Format(glyph[1] * factor),
                Format(glyph[2] * factor), Format(glyph[3] * factor),
                own[4], own[5]
            };
        }

        private static double[] Parse(string[] values)
        {
            if (values == null || values.Length != 6)
                return null;
            var matrix = new double[6];
            for (var i = 0; i < 6; i++)
            {
                if (!double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out matrix[i]))
                    return null;
            }
            return matrix;
        }

        private static double[] Identity()
        {
            return new double[] { 1, 0, 0, 1, 0, 0 };
        }

        /// <summary>
        /// a then b, as WPF composes row-vector matrices (m11, m12, m21, m22, offsetX, offsetY).
        /// </summary>
        private static double[] Multiply(double[] a, double[] b)
        {
            return new[]
            {
                a[0] * b[0] + a[1] * b[2],
                a[0] * b[1] + a[1] * b[3],
                a[2] * b[0] + a[3] * b[2],
                a[2] * b[1] + a[3] * b[3],
                a[4] * b[0] + a[5] * b[2] + b[4],
                a[4] * b[1] + a[5] * b[3] + b[5]
            };
        }

        private static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
