/*
 * Models an immutable ellipse annotation on a page as a center point and two radii, built either
 * directly or from a bounding rectangle. The With methods copy every other value into a new
 * instance. Equality and hashing combine the base values with center, radii and style.
 * ApplyGeometry writes the ellipse to the compact DTO as its bounding rectangle, so GetBounds and
 * FromBounds have to stay inverse to each other.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Ellipse markup
    /// </summary>
    public sealed class EllipseMarkup : Markup
    {
        public MarkupPoint Center { get; }
        public float RadiusX { get; }
        public float RadiusY { get; }

        /// <summary>
        /// Radii are stored exactly as given; nothing here checks that they are positive.
        /// </summary>
        public EllipseMarkup(int id, int page, MarkupPoint center, float radiusX, float radiusY, MarkupStyle style = null)
            : base(id, page, style)
        {
            Center = center;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        /// <summary>
        /// Create ellipse from bounds
        /// </summary>
        public static EllipseMarkup FromBounds(int id, int page, MarkupRect bounds, MarkupStyle style = null)
        {
            // Halves the rectangle to get the radii: a 10 by 4 rectangle gives RadiusX 5 and
            // RadiusY 2, centered on the rectangle's own center.
            return new EllipseMarkup(id, page, bounds.Center,
                bounds.Width / 2f, bounds.Height / 2f, style);
        }

        /// <summary>
        /// Get bounding rectangle
        /// </summary>
        public MarkupRect GetBounds()
        {
            // Inverse of FromBounds: the corner is the center minus the radii and the size is
            // twice the radii, so center (10, 20) with radii 5 and 2 yields X 5, Y 18, width 10,
            // height 4.
            return new MarkupRect(Center.X - RadiusX, Center.Y - RadiusY, 
                RadiusX * 2, RadiusY * 2);
        }

        // Immutable update methods
        public EllipseMarkup WithCenter(MarkupPoint center) =>
            new EllipseMarkup(Id, Page, center, RadiusX, RadiusY, Style);

        public EllipseMarkup WithRadii(float radiusX, float radiusY) =>
            new EllipseMarkup(Id, Page, Center, radiusX, radiusY, Style);

        public EllipseMarkup WithStyle(MarkupStyle style) =>
            new EllipseMarkup(Id, Page, Center, RadiusX, RadiusY, style);

        /// <summary>
        /// Matches only another EllipseMarkup with the same base values, center, radii and style;
        /// the float radii are compared exactly, so any rounding difference makes two ellipses
        /// unequal.
        /// </summary>
        public override bool Equals(Markup other)
        {
            var ellipseMarkup = other as EllipseMarkup;
            return ellipseMarkup != null
                   && base.Equals(other)
                   && Center.Equals(ellipseMarkup.Center)
                   && RadiusX.Equals(ellipseMarkup.RadiusX)
                   && RadiusY.Equals(ellipseMarkup.RadiusY)
                   && Equals(Style, ellipseMarkup.Style);
        }

        /// <summary>
        /// Unchecked lets the multiply-by-397-and-xor chain wrap on overflow instead of throwing; a
        /// null style contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Center.GetHashCode();
                hashCode = (hashCode * 397) ^ RadiusX.GetHashCode();
                hashCode = (hashCode * 397) ^ RadiusY.GetHashCode();
                hashCode = (hashCode * 397) ^ (Style?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"Ellipse[{Id}] at {Center} with radii ({RadiusX}, {RadiusY})";
        }

        protected override void ApplyGeometry(CompactMarkup dto)
        {
            // The DTO gets the bounding rectangle rather than center and radii, so only the
            // Ellipse subtype tells a reader this Rect geometry is not a rectangle.
            var bounds = GetBounds();
            dto.Subtype = MarkupSubtype.Ellipse;
            dto.Geometry = GeometryKind.Rect;
            dto.X = bounds.X;
            dto.Y = bounds.Y;
            dto.W = bounds.Width;
            dto.H = bounds.Height;
        }
    }
}
