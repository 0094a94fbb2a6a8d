/*
 * MarkupFactory turns CompactMarkup records back into Markup subclasses. For each record it first
 * builds a style and a bounding rectangle, then picks the class from the Subtype. Lines take their
 * endings from one packed byte. Polylines and polygons take a border effect from the flags. Text
 * decorations take their kind from the record, or from the subtype when the record has none.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses.Markups.Primitives;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Rebuilds the markup model from the compact wire form written by Markup.ToCompact.
    /// </summary>
    public static class MarkupFactory
    {
        /// <summary>
        /// Markups of a subtype the model has no class for (for example Image) are skipped.
        /// </summary>
        public static IEnumerable<Markup> FromCompact(IEnumerable<CompactMarkup> markups)
        {
            if (markups == null)
                return Enumerable.Empty<Markup>();
            // The sequence is lazy, so records are converted again on each enumeration;
            // MarkupVersion.SetMarkups takes a snapshot of it.
            return markups.Select(FromCompact).Where(x => x != null);
        }

        /// <summary>
        /// Returns null for a null record and for a subtype without a model class.
        /// </summary>
        public static Markup FromCompact(CompactMarkup dto)
        {
            if (dto == null)
                return null;

            // Style and bounds are built for every subtype, even for those that read their
            // geometry from points or from the X2 and Y2 fields.
            var style = new MarkupStyle(dto.ColorRgb, dto.StrokeWidth, dto.BackgroundRgb, dto.LineStyle);
            var bounds = new MarkupRect(dto.X, dto.Y, dto.W, dto.H);
            switch (dto.Subtype)
            {
                case MarkupSubtype.Rectangle:
                    return new RectangleMarkup(dto.Id, dto.Page, bounds, style);
                case MarkupSubtype.Ellipse:
                    return EllipseMarkup.FromBounds(dto.Id, dto.Page, bounds, style);
                case MarkupSubtype.Line:
                    // A line uses X, Y as its start and X2, Y2 as its end, rather than the
                    // bounding rectangle.
                    return new LineMarkup(dto.Id, dto.Page, new MarkupPoint(dto.X, dto.Y), new MarkupPoint(dto.X2, dto.Y2),
                        ExtractStartEnding(dto.LineEndings), ExtractEndEnding(dto.LineEndings), style);
                case MarkupSubtype.Polyline:
                    // Only polylines and polygons read the border effect from Flags.
                    return new PolylineMarkup(dto.Id, dto.Page, Markup.DecodePoints(dto.Points), style,
                        BorderEffectConverter.FromFlags(dto.Flags));
                case MarkupSubtype.Polygon:
                    return new PolygonMarkup(dto.Id, dto.Page, Markup.DecodePoints(dto.Points), style,
                        BorderEffectConverter.FromFlags(dto.Flags));
                case MarkupSubtype.Ink:
                    return new InkMarkup(dto.Id, dto.Page, Markup.DecodePoints(dto.Points), style);
                case MarkupSubtype.Highlight:
                case MarkupSubtype.Underline:
                case MarkupSubtype.Squiggly:
                case MarkupSubtype.StrikeOut:
                    // An explicit TextDecorationKind wins; when it is null, the subtype decides,
                    // so Underline with no kind gives an underline.
                    return new TextDecorationMarkup(dto.Id, dto.Page, Markup.DecodePoints(dto.Points),
                        dto.TextDecorationKind ?? ToDecorationKind(dto.Subtype), style);
                case MarkupSubtype.Text:
                    return new TextMarkup(dto.Id, dto.Page, bounds, style);
                case MarkupSubtype.FreeText:
                    return new FreeTextMarkup(dto.Id, dto.Page, bounds, dto.TextContent, style);
                default:
                    // Callers that use the sequence overload drop these nulls.
                    return null;
            }
        }

        /// <summary>
        /// The start ending is kept in the high nibble of the packed byte.
        /// </summary>
        public static MarkupLineEndings ExtractStartEnding(byte? lineEndings)
        {
            // Example: the byte 0x23 gives a start ending of 2 here and an end ending of 3 in
            // ExtractEndEnding. A null byte gives None for both.
            return lineEndings.HasValue ? (MarkupLineEndings)((lineEndings.Value >> 4) & 0x0F) : MarkupLineEndings.None;
        }

        /// <summary>
        /// The end ending is kept in the low nibble of the packed byte.
        /// </summary>
        public static MarkupLineEndings ExtractEndEnding(byte? lineEndings)
        {
            return lineEndings.HasValue ? (MarkupLineEndings)(lineEndings.Value & 0x0F) : MarkupLineEndings.None;
        }

        /// <summary>
        /// This is only reached for the four decoration subtypes, so the default branch stands for
        /// StrikeOut.
        /// </summary>
        private static MarkupTextDecorationKind ToDecorationKind(MarkupSubtype subtype)
        {
            switch (subtype)
            {
                case MarkupSubtype.Highlight:
                    return MarkupTextDecorationKind.Highlight;
                case MarkupSubtype.Underline:
                    return MarkupTextDecorationKind.Underline;
                case MarkupSubtype.Squiggly:
                    return MarkupTextDecorationKind.Squiggly;
                default:
                    return MarkupTextDecorationKind.StrikeOut;
            }
        }
    }
}
