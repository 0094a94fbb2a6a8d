/*
 * Converts freehand ink markup to a WPF path and back. The markup stores all strokes in one point
 * list, with a (NaN, NaN) point between strokes. ToGeometry makes each stroke one PathFigure
 * holding one PolyLineSegment. ToCompactMarkup walks those figures and writes the same flat list
 * with separators between strokes. The stroke style is carried across both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;
using Standard;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class InkMarkupGeometryConverter : MarkupGeometryConverter
    {
        public InkMarkup InkMarkup => Markup as InkMarkup;

        public InkMarkupGeometryConverter(InkMarkup inkMarkup) : base(inkMarkup)
        {
        }

        public override Path ToGeometry()
        {
            var pathGeometry = new PathGeometry();
            var points = new List<Point>();
            Point? startPoint = null;
            // Each stroke's first point becomes the figure's StartPoint, and the points after it
            // collect in the polyline list until the next separator.
            foreach (var markupPoint in InkMarkup.Points)
            {
                // A separator ends the current stroke; the stroke becomes a figure only if it has a
                // start and at least one more point, and a lone start point is dropped.
                if (float.IsNaN(markupPoint.X) && float.IsNaN(markupPoint.Y))
                {
                    if (points.Any() && startPoint != null)
                    {
                        var figure = new PathFigure { StartPoint = startPoint.Value };
                        figure.Segments.Add(new PolyLineSegment(points, true));
                        pathGeometry.Figures.Add(figure);
                    }
                    points.Clear();
                    startPoint = null;
                }
                else
                {
                    var convertedPoint = new Point(DpiHelper.STextToDpi(markupPoint.X), DpiHelper.STextToDpi(markupPoint.Y));
                    if (startPoint == null)
                        startPoint = convertedPoint;
                    else
                        points.Add(convertedPoint);
                }
            }

            // The last stroke has no trailing separator, so it is flushed here under the same
            // rule. Points [a,b,(NaN,NaN),c,d,e] give two figures: a→b and c→d→e.
            if (points.Any() && startPoint != null)
            {
                var figure = new PathFigure { StartPoint = startPoint.Value };
                figure.Segments.Add(new PolyLineSegment(points, true));
                pathGeometry.Figures.Add(figure);
            }

            var path = new Path
            {
                Data = pathGeometry,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };
            return path;
        }

        public override CompactMarkup ToCompactMarkup(Path geometry, Size pageSize)
        {
            // Needs a PathGeometry with at least one figure; anything else throws
            // InvalidOperationException.
            if (!(geometry.Data is PathGeometry pathGeometry) || !pathGeometry.Figures.Any())
                throw new InvalidOperationException("Path doesn't contain valid ink geometry");

            var inkPoints = new List<MarkupPoint>();

            foreach (var pathFigure in pathGeometry.Figures)
            {
                var convertedStartPoint = pathFigure.StartPoint.ConvertMarkupPoint(pageSize);
                inkPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float)convertedStartPoint.X), DpiHelper.DpiToSText((float)convertedStartPoint.Y)));
                // Single throws unless the figure holds exactly one segment. A segment that is
                // neither a polyline nor a line adds nothing past the start point.
                var segment = pathFigure.Segments.Single();

                if (segment is PolyLineSegment polyLine)
                {
                    inkPoints.AddRange(polyLine.Points.Select(point => point.ConvertMarkupPoint(pageSize)).Select(convertedPoint => new MarkupPoint(DpiHelper.DpiToSText((float)convertedPoint.X), DpiHelper.DpiToSText((float)convertedPoint.Y))));
                }
                else if (segment is LineSegment lineSegment)
                {
                    var convertedPoint = lineSegment.Point.ConvertMarkupPoint(pageSize);
                    inkPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float)convertedPoint.X), DpiHelper.DpiToSText((float)convertedPoint.Y)));
                }
                // A separator follows every figure, and the trailing one is removed after the
                // loop. Figures of 3 and 2 points give 3 + 1 + 2 = 6 entries.
                inkPoints.Add(new MarkupPoint(float.NaN, float.NaN));
            }

            inkPoints.RemoveAt(inkPoints.Count - 1);

            if (inkPoints.Count < 1)
                throw new InvalidOperationException("Path doesn't contain valid ink geometry");

            var style = new MarkupStyle(
                (geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(),
                (float)geometry.StrokeThickness
                );
            return InkMarkup.WithStyle(style).WithPoints(inkPoints.ToArray()).ToCompact();
        }
    }
}
