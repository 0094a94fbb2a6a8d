using System;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// The glyph as the comparison text gives it: text and where it starts, without a glyph run;
    /// the kinds of glyph say where their letters lie.
    /// </summary>
    public abstract partial class ProtoGlyph
    {
        protected ProtoGlyph(double x, double y, string str, int pageNumber)
        {
            StartPoint = new Point(x, y);
            Str = str;
            GMatrix = Matrix.Identity;
            PageNumber = pageNumber;
        }

        /// <summary>
        /// The point the glyph is filed under when a page's glyphs are searched by area.
        /// </summary>
        public abstract Point Location { get; }

        public abstract Int32 CharCount { get; }

        /// <summary>
        /// The bounds, in page units, of the characters [startIndex, startIndex + length) of Str.
        /// </summary>
        public abstract Rect ComputeDesignRect(Int32 startIndex, Int32 length);
    }
}
