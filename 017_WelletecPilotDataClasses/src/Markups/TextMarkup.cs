/*
 * Holds three immutable markups tied to text. A free-text box carries a string, a text decoration
 * covers quad points and has a kind that selects highlight, underline, squiggly or strike-out, and
 * a plain text markup has only a rectangle. Each follows the pattern of the other markups: With
 * methods return copies, and equality and hashing include the base values, the geometry and the
 * style. ApplyGeometry fills the compact DTO; FreeText and Text share Rect geometry, while the
 * decoration uses QuadPoints.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Free text markup
    /// </summary>
    public sealed class FreeTextMarkup : Markup
    {
        public MarkupRect Bounds { get; }
        public string Text { get; }

        public FreeTextMarkup(int id, int page, MarkupRect bounds, string text, MarkupStyle style = null)
            : base(id, page, style)
        {
            Bounds = bounds;
            // Null text becomes an empty string, so Text is never null afterwards, and equality
            // treats null and empty input as the same.
            Text = text ?? "";
        }

        public FreeTextMarkup WithBounds(MarkupRect bounds) =>
            new FreeTextMarkup(Id, Page, bounds, Text, Style);

        public FreeTextMarkup WithText(string text) =>
            new FreeTextMarkup(Id, Page, Bounds, text, Style);

        public FreeTextMarkup WithStyle(MarkupStyle style) =>
            new FreeTextMarkup(Id, Page, Bounds, Text, style);

        /// <summary>
        /// Text is compared with the string == operator, which is ordinal and case-sensitive, so
        /// "Note" and "note" make two markups unequal.
        /// </summary>
        public override bool Equals(Markup other)
        {
            var rich = other as FreeTextMarkup;
            return rich != null
                   && base.Equals(other)
                   && Bounds.Equals(rich.Bounds)
                   && Text == rich.Text
                   && Equals(Style, rich.Style);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Bounds.GetHashCode();
                hashCode = (hashCode * 397) ^ (Text?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString() => $"FreeText[{Id}] at {Bounds}: \"{Text}\"";

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            dto.Subtype = MarkupSubtype.FreeText;
            dto.Geometry = GeometryKind.Rect;
            dto.X = Bounds.X;
            dto.Y = Bounds.Y;
            dto.W = Bounds.Width;
            dto.H = Bounds.Height;
            // The string travels in TextContent next to the rectangle; TextMarkup below writes the
            // same rectangle fields but no text.
            dto.TextContent = Text;
        }
    }

    /// <summary>
    /// Text decoration — covers the four text-markup kinds defined by PDF: Highlight,
    /// Underline, StrikeOut, Squiggly. Coordinates rendered from <see cref="QuadPoints"/>.
    /// </summary>
    public sealed class TextDecorationMarkup : Markup
    {
        public MarkupPoint[] QuadPoints { get; }
        public MarkupTextDecorationKind Kind { get; }

        public TextDecorationMarkup(int id, int page, MarkupPoint[] quadPoints,
            MarkupTextDecorationKind kind, MarkupStyle style = null)
            : base(id, page, style)
        {
            // Null quad points become an empty array, which keeps ToString and the array
            // comparison free of null checks.
            QuadPoints = quadPoints ?? Array.Empty<MarkupPoint>();
            Kind = kind;
        }

        /// <summary>
        /// Because of params, a call with no arguments passes an empty array; an explicit null is
        /// turned into an empty one by the constructor.
        /// </summary>
        public TextDecorationMarkup WithQuadPoints(params MarkupPoint[] points) =>
            new TextDecorationMarkup(Id, Page, points, Kind, Style);

        public TextDecorationMarkup WithStyle(MarkupStyle style) =>
            new TextDecorationMarkup(Id, Page, QuadPoints, Kind, style);

        public override bool Equals(Markup other)
        {
            var tdm = other as TextDecorationMarkup;
            if (tdm == null)
                return false;

            if (!base.Equals(other))
                return false;

            // The order is Kind, then Style, then the arrays, so the costly array comparison runs
            // last.
            if (Kind != tdm.Kind)
                return false;

            if (!Equals(Style, tdm.Style))
                return false;

            return ArrayUtils.Equals(QuadPoints, tdm.QuadPoints);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Kind;
                hashCode = (hashCode * 397) ^ ArrayUtils.GetHashCode(QuadPoints);
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"TextDecoration[{Id}] {Kind} with {QuadPoints.Length} quad points";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            // Highlight, Underline and Squiggly map to their own subtypes; every other kind,
            // StrikeOut included, falls through to MarkupSubtype.StrikeOut.
            dto.Subtype = (Kind == MarkupTextDecorationKind.Highlight)
                ? MarkupSubtype.Highlight
                : (Kind == MarkupTextDecorationKind.Underline)
                    ? MarkupSubtype.Underline
                    : (Kind == MarkupTextDecorationKind.Squiggly)
                        ? MarkupSubtype.Squiggly
                        : MarkupSubtype.StrikeOut;
            dto.Geometry = GeometryKind.QuadPoints;
            dto.Points = EncodePoints(QuadPoints);
            // The kind itself is written as well, so a reader still sees the exact kind even where
            // the subtype fell back to StrikeOut.
            dto.TextDecorationKind = Kind;
        }
    }

    /// <summary>
    /// Text markup
    /// </summary>
    public sealed class TextMarkup : Markup
    {
        public MarkupRect Bounds { get; }

        public TextMarkup(int id, int page, MarkupRect bounds, MarkupStyle style = null)
            : base(id, page, style)
        {
            Bounds = bounds;
        }

        public TextMarkup WithBounds(MarkupRect bounds) =>
            new TextMarkup(Id, Page, bounds, Style);

        public TextMarkup WithStyle(MarkupStyle style) =>
            new TextMarkup(Id, Page, Bounds, style);

        public override bool Equals(Markup other)
        {
            var textMarkup = other as TextMarkup;
            return textMarkup != null
                   && base.Equals(other)
                   && Bounds.Equals(textMarkup.Bounds)
                   && Equals(Style, textMarkup.Style);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Bounds.GetHashCode();
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString() => $"Text[{Id}] at {Bounds}";

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            // Only the subtype separates this DTO from a rectangle or free-text one, since the
            // geometry kind and bounds fields are the same.
            dto.Subtype = MarkupSubtype.Text;
            dto.Geometry = GeometryKind.Rect;
            dto.X = Bounds.X;
            dto.Y = Bounds.Y;
            dto.W = Bounds.Width;
            dto.H = Bounds.Height;
        }
    }
}
