/*
 * Converts a rectangle markup's bounds to a Path holding a RectangleGeometry, and back. ToGeometry
 * scales the corners of the bounds through DpiHelper.STextToDpi. ToCompactMarkup reads the corners
 * of the path geometry's bounds, scales them back with ConvertMarkupPoint and
 * DpiHelper.DpiToSText, and stores origin plus size with the path's stroke style.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;
using Standard;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class RectangleMarkupGeometryConverter : MarkupGeometryConverter
    {
        public RectangleMarkup RectangleMarkup => Markup as RectangleMarkup;

        public RectangleMarkupGeometryConverter(Markup markup) : base(markup)
        {
        }

        public override Path ToGeometry()
        {
            var topLeft = new Point(DpiHelper.STextToDpi(RectangleMarkup.Bounds.Left), DpiHelper.STextToDpi(RectangleMarkup.Bounds.Top));
            var bottomRight = new Point(DpiHelper.STextToDpi(RectangleMarkup.Bounds.Right), DpiHelper.STextToDpi(RectangleMarkup.Bounds.Bottom));
            // A Rect built from two points spans both whatever their order, so swapped corners
            // still give a non-negative width and height.
            var geometry = new RectangleGeometry(new Rect(topLeft, bottomRight));

            return new Path
            {
                Data = geometry,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };
        }

        public override CompactMarkup ToCompactMarkup(Path geometry, System.Windows.Size pageSize)
        {
            // Bounds works for any geometry type, so unlike the other converters this one makes no
            // check on the shape.
            var convertedTopLeft = geometry.Data.Bounds.TopLeft.ConvertMarkupPoint(pageSize);
            var convertedBottomRight = geometry.Data.Bounds.BottomRight.ConvertMarkupPoint(pageSize);

            var convertedPointTopLeft = new MarkupPoint(DpiHelper.DpiToSText((float)convertedTopLeft.X), DpiHelper.DpiToSText((float)convertedTopLeft.Y));
            var convertedPointBottomRight = new MarkupPoint(DpiHelper.DpiToSText((float)convertedBottomRight.X), DpiHelper.DpiToSText((float)convertedBottomRight.Y));

            // Width and height are taken after converting back: corners (10, 20) and (110, 70)
            // give MarkupRect(10, 20, 100, 50).
            var width = convertedPointBottomRight.X - convertedPointTopLeft.X;
            var height = convertedPointBottomRight.Y - convertedPointTopLeft.Y;

            var markupStyle = new MarkupStyle((geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(), (float) geometry.StrokeThickness);
            return RectangleMarkup.WithStyle(markupStyle).WithBounds(new MarkupRect(convertedPointTopLeft.X, convertedPointTopLeft.Y, width, height)).ToCompact();
        }
    }
}
