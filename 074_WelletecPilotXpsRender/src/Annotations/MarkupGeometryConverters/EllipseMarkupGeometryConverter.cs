/*
 * Turns an ellipse markup into a stroked WPF ellipse path and back. ToGeometry builds the bounding
 * rectangle from the markup's center and radii, converting each coordinate with
 * DpiHelper.STextToDpi. ToCompactMarkup runs the reverse path: the edited path's bounds pass
 * through ConvertMarkupPoint and DpiHelper.DpiToSText, and the center and radii are rebuilt from
 * the two corners. The stroke color and thickness are carried across both ways.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;
using Standard;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class EllipseMarkupGeometryConverter : MarkupGeometryConverter
    {
        /// <summary>
        /// Null when the markup given to the constructor is not an EllipseMarkup, since the cast
        /// uses as; both conversions read it without a check.
        /// </summary>
        public EllipseMarkup EllipseMarkup => Markup as EllipseMarkup;

        public EllipseMarkupGeometryConverter(Markup markup) : base(markup)
        {
        }

        public override Path ToGeometry()
        {
            // Corners are center minus and plus the radii, converted one coordinate at a time:
            // center (10,20) with radii (4,3) gives corners (6,17) and (14,23) before conversion.
            var topLeft = new Point(DpiHelper.STextToDpi(EllipseMarkup.Center.X - EllipseMarkup.RadiusX),
                DpiHelper.STextToDpi(EllipseMarkup.Center.Y - EllipseMarkup.RadiusY));
            var bottomRight = new Point(DpiHelper.STextToDpi(EllipseMarkup.Center.X + EllipseMarkup.RadiusX),
                DpiHelper.STextToDpi(EllipseMarkup.Center.Y + EllipseMarkup.RadiusY));

            var geometry = new EllipseGeometry(new Rect(topLeft, bottomRight));
            var path = new Path()
            {
                Data = geometry,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };
            return path;
        }

        public override CompactMarkup ToCompactMarkup(Path geometry, Size pageSize)
        {
            // The corners come from the geometry's bounds, so a path moved or resized during
            // editing is measured as it now stands, not as the markup first described it.
            var topLeft = geometry.Data.Bounds.TopLeft.ConvertMarkupPoint(pageSize);
            var bottomRight = geometry.Data.Bounds.BottomRight.ConvertMarkupPoint(pageSize);

            var convertedTopLeft = new MarkupPoint(DpiHelper.DpiToSText((float)topLeft.X), DpiHelper.DpiToSText((float)topLeft.Y));
            var convertedBottomRight = new MarkupPoint(DpiHelper.DpiToSText((float)bottomRight.X), DpiHelper.DpiToSText((float)bottomRight.Y));
            // Radii are half the converted width and height, and the center is the top-left corner
            // plus those halves: corners (6,17) and (14,23) give radii 4 and 3 and center (10,20).
            var xRadius = (convertedBottomRight.X - convertedTopLeft.X) / 2;
            var yRadius = (convertedBottomRight.Y - convertedTopLeft.Y) / 2;
            var center = new MarkupPoint(convertedTopLeft.X + xRadius, convertedTopLeft.Y + yRadius);
            var style = new MarkupStyle(
                (geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(),
                (float)geometry.StrokeThickness
                );
            
           // Builds on the existing markup, so fields other than style, center and radii keep
           // their values.
           return EllipseMarkup.WithStyle(style).WithCenter(center).WithRadii(xRadius, yRadius).ToCompact();
        }
    }
}
