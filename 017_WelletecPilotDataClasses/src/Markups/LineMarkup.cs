/*
 * Models an immutable straight line between two points, with an ending style at each end. The With
 * methods rebuild the whole object with one group of values swapped. Equality and hashing cover
 * both points, both endings and the style. ApplyGeometry writes the start as X/Y and the end as
 * X2/Y2, and packs both endings into one byte.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Line markup
    /// </summary>
    public sealed class LineMarkup : Markup
    {
        public MarkupPoint Start { get; }
        public MarkupPoint End { get; }
        public MarkupLineEndings StartEnding { get; }
        public MarkupLineEndings EndEnding { get; }

        /// <summary>
        /// Both endings default to None, so a plain segment needs only the two points.
        /// </summary>
        public LineMarkup(int id, int page, MarkupPoint start, MarkupPoint end,
            MarkupLineEndings startEnding = MarkupLineEndings.None,
            MarkupLineEndings endEnding = MarkupLineEndings.None,
            MarkupStyle style = null)
            : base(id, page, style)
        {
            Start = start;
            End = end;
            StartEnding = startEnding;
            EndEnding = endEnding;
        }

        // Immutable update methods
        public LineMarkup WithPoints(MarkupPoint start, MarkupPoint end) =>
            new LineMarkup(Id, Page, start, end, StartEnding, EndEnding, Style);

        /// <summary>
        /// The parameters here are the two endings, not coordinates; WithPoints above is the one
        /// that moves the line.
        /// </summary>
        public LineMarkup WithEndings(MarkupLineEndings start, MarkupLineEndings end) =>
            new LineMarkup(Id, Page, Start, End, start, end, Style);

        public LineMarkup WithStyle(MarkupStyle style) =>
            new LineMarkup(Id, Page, Start, End, StartEnding, EndEnding, style);

        public override bool Equals(Markup other)
        {
            var lineMarkup = other as LineMarkup;
            return lineMarkup != null
                   && base.Equals(other)
                   && Start.Equals(lineMarkup.Start)
                   && End.Equals(lineMarkup.End)
                   && StartEnding == lineMarkup.StartEnding
                   && EndEnding == lineMarkup.EndEnding
                   && Equals(Style, lineMarkup.Style);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Start.GetHashCode();
                hashCode = (hashCode * 397) ^ End.GetHashCode();
                // The endings are mixed in as their int values, so swapping the start and end
                // endings changes the hash.
                hashCode = (hashCode * 397) ^ (int)StartEnding;
                hashCode = (hashCode * 397) ^ (int)EndEnding;
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"Line[{Id}] from {Start} to {End}";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            dto.Subtype = MarkupSubtype.Line;
            dto.Geometry = GeometryKind.Line;
            dto.X = Start.X;
            dto.Y = Start.Y;
            dto.X2 = End.X;
            dto.Y2 = End.Y;
            // The start ending goes in the high four bits and the end ending in the low four:
            // start 2 and end 3 give (2 << 4) | 3 = 0x23. Each ending must fit in four bits, or
            // the two overlap or are cut off by the byte cast.
            dto.LineEndings = (byte)(((byte)StartEnding << 4) | (byte)EndEnding);
        }
    }
}
