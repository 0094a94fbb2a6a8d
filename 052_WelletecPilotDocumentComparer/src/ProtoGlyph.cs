/*
 * Represents one positioned glyph run with its text, transform and page number. Its equality is
 * loose enough to pair the same text drawn at nearly the same place in two documents. StartIndex
 * and EndIndex are set after construction.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.DocumentComparer
{
    public abstract partial class ProtoGlyph
    {
        public ProtoGlyph(double x, double y, string str, GlyphRun run, Transform transform, int pageNumber)
        {
            StartPoint = new Point(x, y);
            Str = str;
            GRun = run;
            // The matrix is kept unrounded; the tolerance in Equals absorbs small differences.
            GMatrix = transform.Value;
            PageNumber = pageNumber;
        }

        public int PageNumber { get; private set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public Point StartPoint { get; private set; }
        public string Str { get; private set; }
        public GlyphRun GRun { get; private set; }
        public Matrix GMatrix { get; private set; }

        public override bool Equals(object obj)
        {
            var pg2 = obj as ProtoGlyph;
            if (pg2 == null)
                return false;
            // Each of the six matrix terms must differ by less than 0.05, e.g. OffsetX 10.00 and
            // 10.04 match, but 10.00 and 10.06 do not.
            var matrixEquals = AreMatrixesAlmostEqual(GMatrix, pg2.GMatrix, 0.05f);
            // Glyph runs match when their start points are less than 8 units apart and their
            // transforms are almost equal, and their text is the same.
            return (StartPoint - pg2.StartPoint).Length < 8 && matrixEquals && Str == pg2.Str;
        }

        /// <summary>
        /// Hashing on the text alone stays consistent with Equals, which requires identical text,
        /// while position and matrix are compared with tolerance and so cannot be hashed.
        /// </summary>
        public override int GetHashCode()
        {
            return Str.GetHashCode();
        }

        private bool AreMatrixesAlmostEqual(Matrix m1, Matrix m2, float epsilon)
        {
            return Math.Abs(m1.M11 - m2.M11) < epsilon &&
                   Math.Abs(m1.M21 - m2.M21) < epsilon &&
                   Math.Abs(m1.M12 - m2.M12) < epsilon &&
                   Math.Abs(m1.M22 - m2.M22) < epsilon &&
                   Math.Abs(m1.OffsetX - m2.OffsetX) < epsilon &&
                   Math.Abs(m1.OffsetY - m2.OffsetY) < epsilon;
        }
    }
}
