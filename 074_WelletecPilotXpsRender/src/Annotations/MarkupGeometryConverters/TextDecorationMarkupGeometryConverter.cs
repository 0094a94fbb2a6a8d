/*
 * Converts a text-decoration markup into WPF line geometry and back. ToGeometry draws one
 * horizontal line per four-point quad, placed according to the decoration kind; Highlight is drawn
 * with a stroke as tall as the tallest quad. ToCompactMarkup goes the other way and collapses the
 * drawn path into a single bounding quad, keeping the path's stroke color and thickness.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class TextDecorationMarkupGeometryConverter : MarkupGeometryConverter
    {
        /// <summary>
        /// Null when the wrapped markup is not a TextDecorationMarkup.
        /// </summary>
        public TextDecorationMarkup TextDecorationMarkup => Markup as TextDecorationMarkup;

        public TextDecorationMarkupGeometryConverter(Markup markup) : base(markup)
        {
        }

        public override Path ToGeometry()
        {
            var figure = new GeometryGroup();
            
            var heightTextDecoration = 0d;
            var markupPoints = TextDecorationMarkup.QuadPoints;
            // Quad points come in groups of four; any other count draws nothing and leaves the
            // height at zero. Each quad uses only its first and third points as opposite corners,
            // converted by STextToDpi.
            if (markupPoints.Length%4 == 0)
            {
                var length = markupPoints.Length/4;
                for (var i = 0; i < length; i++)
                {
                    var point = i * 4;
                    var secondPoint = point + 2;
                    var leftPoint = new Point(Standard.DpiHelper.STextToDpi(markupPoints[point].X), Standard.DpiHelper.STextToDpi(markupPoints[point].Y));
                    var rightPoint = new Point(Standard.DpiHelper.STextToDpi(markupPoints[secondPoint].X), Standard.DpiHelper.STextToDpi(markupPoints[secondPoint].Y));
                    var heightQuadPoint = Math.Abs(leftPoint.Y - rightPoint.Y);
                    // Keeps the tallest quad height across all quads; only Highlight uses it, as
                    // its stroke thickness.
                    if (heightQuadPoint > heightTextDecoration)
                        heightTextDecoration = heightQuadPoint;
                    // Picks the line's y from the decoration kind. Example: first point y 112,
                    // third point y 100, stroke 2, so height is 12. Underline or Squiggly go to
                    // 100 + 1 = 101; StrikeOut goes to 112 - 6 - 0.67 = 105.33; any other kind,
                    // such as Highlight, goes to 112 - 6 = 106.
                    var typeTextMarkupHeight = TextDecorationMarkup.Kind == MarkupTextDecorationKind.Underline ||
                                               TextDecorationMarkup.Kind == MarkupTextDecorationKind.Squiggly
                        ? rightPoint.Y + StrokeThickness / 2
                        : TextDecorationMarkup.Kind == MarkupTextDecorationKind.StrikeOut
                            ? leftPoint.Y - heightQuadPoint / 2 - StrokeThickness / 3
                            : leftPoint.Y - heightQuadPoint / 2;
                    // Both ends share that y, so each quad yields one horizontal segment spanning
                    // its two x values.
                    var parallelLeftPoint = new Point(leftPoint.X, typeTextMarkupHeight);
                    var parallelRightPoint = new Point(rightPoint.X, typeTextMarkupHeight);
                    var lineGeometry = new LineGeometry(parallelLeftPoint, parallelRightPoint);
                    figure.Children.Add(lineGeometry);
                }
            }
            var path = new Path { Data = figure };
            path.Stroke = StrokeBrush;
            // Highlight's stroke is as thick as the tallest quad; every other kind uses the base
            // stroke thickness.
            path.StrokeThickness = TextDecorationMarkup.Kind == MarkupTextDecorationKind.Highlight
                ? heightTextDecoration
                : StrokeThickness;
            return path;
        }

        /// <summary>
        /// Stores the path bounds converted to page units and the stroke style; the bounds are kept
        /// as one quad of four points.
        /// </summary>
        public override CompactMarkup ToCompactMarkup(Path geometry, Size pageSize)
        {
            // Uses the bounds of the whole path data, so several decorated lines collapse into one
            // rectangle. The corners are converted to page units and then by DpiToSText.
            var topLeftInpixels = geometry.Data.Bounds.TopLeft.ConvertMarkupPoint(pageSize);
            var bottomRightInpixels = geometry.Data.Bounds.BottomRight.ConvertMarkupPoint(pageSize);
            var topLeft = new MarkupPoint(Standard.DpiHelper.DpiToSText((float)topLeftInpixels.X), Standard.DpiHelper.DpiToSText((float)topLeftInpixels.Y));
            var bottomRight = new MarkupPoint(Standard.DpiHelper.DpiToSText((float)bottomRightInpixels.X), Standard.DpiHelper.DpiToSText((float)bottomRightInpixels.Y));
            // The color comes from a solid-color stroke brush, otherwise from the default drawing
            // attributes; the last two style arguments stay null.
            var markupStyle = new MarkupStyle(
                    (geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(),
                    (float)geometry.StrokeThickness, null, null);
            var markup = TextDecorationMarkup.WithStyle(markupStyle);
            // The corner order is top-left, top-right, bottom-right, bottom-left. That puts
            // opposite corners at indices 0 and 2, the pair ToGeometry reads back.
            markup = markup.WithQuadPoints(new[]
            {
                new MarkupPoint(topLeft.X, topLeft.Y),
                new MarkupPoint(bottomRight.X, topLeft.Y),
                new MarkupPoint(bottomRight.X, bottomRight.Y),
                new MarkupPoint(topLeft.X, bottomRight.Y)
            });
           return markup.ToCompact();
        }
    }
}
