/*
 * Turns a line markup into a WPF Path and back. ToGeometry scales the markup's start and end
 * points through DpiHelper.STextToDpi and adds a LineGeometry and the ending geometries from
 * LineEnding to one group. ToCompactMarkup reads a PathGeometry and lets
 * LineEnding.GetLineDescription split it into a body and a right-hand ending. It then scales the
 * two body points back with ConvertMarkupPoint and DpiHelper.DpiToSText and rebuilds the markup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.XpsRender.Viewer;
using Standard;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class LineGeometryConverter : MarkupGeometryConverter
    {
        /// <summary>
        /// Null when the wrapped Markup is not a LineMarkup. The constructor accepts any Markup, so
        /// both conversions depend on being given a LineMarkup.
        /// </summary>
        public LineMarkup LineMarkup => Markup as LineMarkup;

        public LineGeometryConverter(Markup markup) : base(markup)
        {
        }

        public override Path ToGeometry()
        {
            var startPoint = new Point(DpiHelper.STextToDpi(LineMarkup.Start.X), DpiHelper.STextToDpi(LineMarkup.Start.Y));
            var endPoint = new Point(DpiHelper.STextToDpi(LineMarkup.End.X), DpiHelper.STextToDpi(LineMarkup.End.Y));
            var geometry = new LineGeometry(startPoint, endPoint);
            var endings = LineEnding.GetMarkupLineEndings(LineMarkup.StartEnding, LineMarkup.EndEnding, startPoint, endPoint).ToList();
            // The line and its endings share one GeometryGroup, so a single Path strokes them all
            // with the same brush and thickness.
            var geometryGroup = new GeometryGroup();
            geometryGroup.Children.Add(geometry);
            foreach (var ending in endings)
            {
                geometryGroup.Children.Add(ending);
            }

            return new Path
            {
                Data = geometryGroup,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };
        }

        public override CompactMarkup ToCompactMarkup(Path geometry, Size pageSize)
        {
            // Only a PathGeometry with at least one figure is read. Any other Data, including an
            // empty path, falls through to the exception at the end.
            if (geometry.Data is PathGeometry pathGeometry && pathGeometry.Figures.Any())
            {
                var lineDescription = LineEnding.GetLineDescription(pathGeometry);

                // A body of exactly two points is taken as start and end; any other count throws.
                if (lineDescription.LineBody.Count == 2)
                {
                    var startPoint = lineDescription.LineBody.First().ConvertMarkupPoint(pageSize);
                    var endPoint = lineDescription.LineBody.Last().ConvertMarkupPoint(pageSize);

                    var markupStartPoint = new MarkupPoint(DpiHelper.DpiToSText((float) startPoint.X), DpiHelper.DpiToSText((float) startPoint.Y));
                    var markupEndPoint = new MarkupPoint(DpiHelper.DpiToSText((float) endPoint.X), DpiHelper.DpiToSText((float) endPoint.Y));

                    // The start ending is always written as None, whatever the markup had
                    // before.
                    var markupStartEnding = MarkupLineEndings.None;
                    // Any right-hand ending found in the path is stored as OpenArrow; with none found
                    // it is stored as None.
                    var markupEndEnding = lineDescription.RightLineEnding.Count > 0 ? MarkupLineEndings.OpenArrow : MarkupLineEndings.None;

                    // Stroke colour is read only from a SolidColorBrush. Any other brush type, or
                    // a null stroke, falls back to the default drawing colour.
                    var markupStyle = new MarkupStyle((geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(), (float) geometry.StrokeThickness);
                    return LineMarkup.WithStyle(markupStyle).WithPoints(markupStartPoint, markupEndPoint).WithEndings(markupStartEnding, markupEndEnding).ToCompact();
                }
            }

            throw new InvalidOperationException("Path doesn't contain valid line geometry");
        }
    }
}
