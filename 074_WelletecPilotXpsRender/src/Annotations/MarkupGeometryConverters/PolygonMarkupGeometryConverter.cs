/*
 * Converts a polygon markup to a closed WPF Path and back, choosing the shape by the markup's
 * BorderEffect. With no border effect the points become one closed figure; with Cloud the scaled
 * points go to CloudPathGeometryCreator. ToCompactMarkup uses the BorderEffect of the current
 * markup, not the shape of the path, to decide how to read the points back. It scales them with
 * ConvertMarkupPoint and DpiHelper.DpiToSText and rebuilds the markup with the path's stroke
 * style.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataClasses.Markups.Primitives;
using Welletec.Pilot.XpsRender.Tools;
using Standard;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public class PolygonMarkupGeometryConverter : MarkupGeometryConverter
    {
        public PolygonMarkup PolygonMarkup => Markup as PolygonMarkup;

        public PolygonMarkupGeometryConverter(PolygonMarkup polygonMarkup) : base(polygonMarkup)
        {
        }

        public override Path ToGeometry()
        {
            // Two points or fewer throw before any geometry is built.
            if (PolygonMarkup.Points.Length < 3)
            {
                throw new InvalidOperationException("Need at least 3 points");
            }

            var geometry = new PathGeometry();

            // BorderEffect values other than None and Cloud hit no case, so the returned Path
            // holds the empty PathGeometry created above.
            switch (PolygonMarkup.BorderEffect)
            {
                case BorderEffect.None:
                    {
                        var firstPoint = PolygonMarkup.Points[0];
                        // For points A, B, C, D the figure starts at A and its PolyLineSegment
                        // holds B, C, D. IsClosed then draws the edge from D back to A.
                        var pathFigure = new PathFigure { StartPoint = new Point(DpiHelper.STextToDpi(firstPoint.X), DpiHelper.STextToDpi(firstPoint.Y)), IsClosed = true };
                        pathFigure.Segments.Add(new PolyLineSegment(PolygonMarkup.Points.Skip(1).Select(point => new Point(DpiHelper.STextToDpi(point.X), DpiHelper.STextToDpi(point.Y))), true));
                        geometry.Figures.Add(pathFigure);
                        break;
                    }
                case BorderEffect.Cloud:
                    // The whole point list, first point included, goes to the cloud builder, whose
                    // result replaces the empty geometry.
                    geometry = CloudPathGeometryCreator.CreateGeometry(PolygonMarkup.Points.Select(point => new Point(DpiHelper.STextToDpi(point.X), DpiHelper.STextToDpi(point.Y))).ToList(), 1, true);
                    break;
            }

            return new Path
            {
                Data = geometry,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };
        }

        public override CompactMarkup ToCompactMarkup(Path geometry, System.Windows.Size pageSize)
        {
            if (geometry.Data is PathGeometry pathGeometry && pathGeometry.Figures.Any())
            {
                var convertedPoints = new System.Collections.Generic.List<MarkupPoint>();
                switch (PolygonMarkup.BorderEffect)
                {
                    case BorderEffect.None:
                        {
                            // Single throws if the path holds more than one figure; Figures.Any
                            // above rules out none.
                            var pathFigure = pathGeometry.Figures.Single();
                            var convertedPoint = pathFigure.StartPoint.ConvertMarkupPoint(pageSize);
                            convertedPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float)convertedPoint.X), DpiHelper.DpiToSText((float)convertedPoint.Y)));
                            // The start point plus the first segment's points rebuild the list: a
                            // figure starting at A with segment B, C, D gives A, B, C, D. Segments
                            // after the first are ignored.
                            if (pathFigure.Segments.Any() && pathFigure.Segments[0] is PolyLineSegment pathFigureBody)
                            {
                                convertedPoints.AddRange(pathFigureBody.Points.Select(point => point.ConvertMarkupPoint(pageSize)).Select(converted => new MarkupPoint(DpiHelper.DpiToSText((float) converted.X), DpiHelper.DpiToSText((float) converted.Y))));
                            }

                            else
                            {
                                throw new InvalidOperationException("Path doesn't contain valid polygon geometry");
                            }

                            break;
                        }

                    case BorderEffect.Cloud:
                        // Only each figure's start point is kept, so the result has one point per
                        // figure. Every figure must have exactly one segment.
                        foreach (var pathFigure in pathGeometry.Figures)
                        {
                            if (pathFigure.Segments.Count != 1)
                            {
                                throw new InvalidOperationException("Path doesn't contain valid polygon geometry");
                            }
                            var convertedPoint = pathFigure.StartPoint.ConvertMarkupPoint(pageSize);
                            convertedPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float) convertedPoint.X), DpiHelper.DpiToSText((float) convertedPoint.Y)));
                        }

                        break;

                    // Any other BorderEffect cannot be read back.
                    default: throw new InvalidOperationException($"{PolygonMarkup.BorderEffect} border effect is not supported");
                }

                var markupStyle = new MarkupStyle((geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(), (float) geometry.StrokeThickness);
                return PolygonMarkup.WithStyle(markupStyle).WithPoints(convertedPoints.ToArray()).ToCompact();
            }

            throw new InvalidOperationException("Path doesn't contain valid polygon geometry");
        }
    }
}
