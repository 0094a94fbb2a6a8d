/*
 * Models two immutable vertex-based shapes, a polygon and a polyline, each holding a point array
 * and an optional border effect. Both follow the same pattern. The With methods return copies, and
 * equality checks the base values, the border effect and the points. ApplyGeometry writes Vertices
 * geometry and the encoded points, plus flags from BorderEffectConverter when the effect is not
 * None. On the wire the two shapes differ only by Subtype, so a change to one class usually
 * belongs in the other as well.
 */
using System;
using Welletec.Pilot.DataClasses.Markups.Primitives;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Polygon markup
    /// </summary>
    public sealed class PolygonMarkup : Markup
    {
        public MarkupPoint[] Points { get; }
        public BorderEffect BorderEffect { get; }

        public PolygonMarkup(int id, int page, MarkupPoint[] points, MarkupStyle style = null,
                             BorderEffect borderEffect = BorderEffect.None)
            : base(id, page, style)
        {
            // Null becomes an empty array, so Points.Length and the array comparison can rely on a
            // non-null value.
            Points = points ?? Array.Empty<MarkupPoint>();
            BorderEffect = borderEffect;
        }

        // Immutable update methods
        public PolygonMarkup WithPoints(MarkupPoint[] points) =>
            new PolygonMarkup(Id, Page, points, Style, BorderEffect);

        public PolygonMarkup WithStyle(MarkupStyle style) =>
            new PolygonMarkup(Id, Page, Points, style, BorderEffect);

        public PolygonMarkup WithBorderEffect(BorderEffect borderEffect) =>
            new PolygonMarkup(Id, Page, Points, Style, borderEffect);

        public override bool Equals(Markup other)
        {
            var polygonMarkup = other as PolygonMarkup;
            if (polygonMarkup == null)
                return false;

            if (!base.Equals(other))
                return false;

            // The enum check is cheaper than comparing arrays, so it runs before
            // ArrayUtils.Equals.
            if (BorderEffect != polygonMarkup.BorderEffect)
                return false;

            return ArrayUtils.Equals(Points, polygonMarkup.Points);
        }

        /// <summary>
        /// The point array, the effect as an int and the style are folded in with the same 397
        /// multiply-xor step; unchecked keeps overflow from throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayUtils.GetHashCode(Points);
                hashCode = (hashCode * 397) ^ (int)BorderEffect;
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Only Cloud is named in the text; None adds nothing to the string.
            var effectInfo = BorderEffect == BorderEffect.Cloud ? " (Cloud)" : "";
            return $"Polygon[{Id}] with {Points.Length} points{effectInfo}";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            dto.Subtype = MarkupSubtype.Polygon;
            dto.Geometry = GeometryKind.Vertices;
            dto.Points = EncodePoints(Points);
            // When the effect is None, Flags is left untouched and keeps whatever the DTO already
            // held; for Cloud, ToFlags yields 0x01, which FromFlags reads back as Cloud.
            if (BorderEffect != BorderEffect.None)
                dto.Flags = Welletec.Pilot.DataClasses.Markups.Primitives.BorderEffectConverter.ToFlags(BorderEffect);
        }
    }

    /// <summary>
    /// Polyline markup
    /// </summary>
    public sealed class PolylineMarkup : Markup
    {
        public MarkupPoint[] Points { get; }
        public BorderEffect BorderEffect { get; }

        public PolylineMarkup(int id, int page, MarkupPoint[] points, MarkupStyle style = null,
                              BorderEffect borderEffect = BorderEffect.None)
            : base(id, page, style)
        {
            // Same null-to-empty rule as PolygonMarkup, for the same reason.
            Points = points ?? Array.Empty<MarkupPoint>();
            BorderEffect = borderEffect;
        }

        // Immutable update methods
        public PolylineMarkup WithPoints(MarkupPoint[] points) =>
            new PolylineMarkup(Id, Page, points, Style, BorderEffect);

        public PolylineMarkup WithStyle(MarkupStyle style) =>
            new PolylineMarkup(Id, Page, Points, style, BorderEffect);

        public PolylineMarkup WithBorderEffect(BorderEffect borderEffect) =>
            new PolylineMarkup(Id, Page, Points, Style, borderEffect);

        public override bool Equals(Markup other)
        {
            var polylineMarkup = other as PolylineMarkup;
            if (polylineMarkup == null)
                return false;

            if (!base.Equals(other))
                return false;

            // As in PolygonMarkup, the effect is checked before the costlier array comparison.
            if (BorderEffect != polylineMarkup.BorderEffect)
                return false;

            return ArrayUtils.Equals(Points, polylineMarkup.Points);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayUtils.GetHashCode(Points);
                hashCode = (hashCode * 397) ^ (int)BorderEffect;
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            var effectInfo = BorderEffect == BorderEffect.Cloud ? " (Cloud)" : "";
            return $"Polyline[{Id}] with {Points.Length} points{effectInfo}";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            dto.Subtype = MarkupSubtype.Polyline;
            dto.Geometry = GeometryKind.Vertices;
            dto.Points = EncodePoints(Points);
            // Identical to the polygon path except for the Subtype, so a reader tells the two
            // shapes apart by that field alone.
            if (BorderEffect != BorderEffect.None)
                dto.Flags = Welletec.Pilot.DataClasses.Markups.Primitives.BorderEffectConverter.ToFlags(BorderEffect);
        }
    }
}
