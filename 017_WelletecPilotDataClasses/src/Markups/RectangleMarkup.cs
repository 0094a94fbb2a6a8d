/*
 * Models an immutable rectangle annotation held as a single MarkupRect. Updates return copies, and
 * equality and hashing combine the base values, the bounds and the style. ApplyGeometry copies the
 * bounds field by field into Rect geometry with the Rectangle subtype.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Rectangle markup
    /// </summary>
    public sealed class RectangleMarkup : Markup
    {
        public MarkupRect Bounds { get; }

        public RectangleMarkup(int id, int page, MarkupRect bounds, MarkupStyle style = null)
            : base(id, page, style)
        {
            Bounds = bounds;
        }

        // Immutable update methods
        public RectangleMarkup WithBounds(MarkupRect bounds) =>
            new RectangleMarkup(Id, Page, bounds, Style);

        public RectangleMarkup WithStyle(MarkupStyle style) =>
            new RectangleMarkup(Id, Page, Bounds, style);

        public override bool Equals(Markup other)
        {
            var rectMarkup = other as RectangleMarkup;
            return rectMarkup != null
                   && base.Equals(other)
                   && Bounds.Equals(rectMarkup.Bounds)
                   && Equals(Style, rectMarkup.Style);
        }

        /// <summary>
        /// Unchecked keeps the multiply-by-397-and-xor chain from throwing on overflow; a null
        /// style contributes 0.
        /// </summary>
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

        public override string ToString()
        {
            return $"Rectangle[{Id}] at {Bounds}";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            // Ellipse, free-text and text markups also use Rect geometry, so Subtype is the only
            // thing that marks this DTO as a rectangle.
            dto.Subtype = MarkupSubtype.Rectangle;
            dto.Geometry = GeometryKind.Rect;
            dto.X = Bounds.X;
            dto.Y = Bounds.Y;
            dto.W = Bounds.Width;
            dto.H = Bounds.Height;
        }
    }
}
