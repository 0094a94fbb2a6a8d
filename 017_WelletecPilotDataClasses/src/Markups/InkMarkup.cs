/*
 * Models an immutable freehand curve as an ordered point array. Updates return new instances, and
 * equality and hashing include the points and style. ApplyGeometry hands the points to the
 * inherited EncodePoints for the compact DTO.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Ink (curve) markup
    /// </summary>
    public sealed class InkMarkup : Markup
    {
        public MarkupPoint[] Points { get; }

        public InkMarkup(int id, int page, MarkupPoint[] points, MarkupStyle style = null)
            : base(id, page, style)
        {
            // A null array becomes an empty one, so Points.Length in ToString and the array
            // comparison never see null.
            Points = points ?? Array.Empty<MarkupPoint>();
        }

        // Immutable update methods
        public InkMarkup WithPoints(MarkupPoint[] points) =>
            new InkMarkup(Id, Page, points, Style);

        public InkMarkup WithStyle(MarkupStyle style) =>
            new InkMarkup(Id, Page, Points, style);

        /// <summary>
        /// The cheap type, base and style checks run first, and the point arrays are compared last
        /// through ArrayUtils.
        /// </summary>
        public override bool Equals(Markup other)
        {
            var inkMarkup = other as InkMarkup;
            if (inkMarkup == null)
                return false;

            if (!base.Equals(other))
                return false;

            if (!Equals(Style, inkMarkup.Style))
                return false;

            return ArrayUtils.Equals(Points, inkMarkup.Points);
        }

        /// <summary>
        /// Points are hashed through ArrayUtils, the same helper class that Equals uses for them; a
        /// null style adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayUtils.GetHashCode(Points);
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"Ink[{Id}] with {Points.Length} points";
        }

        /// <summary>
        /// Ink has its own Ink geometry kind rather than Vertices, although its points go through
        /// the same EncodePoints call as polygons.
        /// </summary>
        protected override void ApplyGeometry(CompactMarkup dto)
        {
            dto.Subtype = MarkupSubtype.Ink;
            dto.Geometry = GeometryKind.Ink;
            dto.Points = EncodePoints(Points);
        }
    }
}
