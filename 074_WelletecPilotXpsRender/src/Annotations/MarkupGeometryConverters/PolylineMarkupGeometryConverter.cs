/*
 * Converts a polyline markup to an open WPF Path and back; it works like the polygon converter
 * except that the figures are left open. ToGeometry scales the points through DpiHelper.STextToDpi
 * and either lays them out as one figure or, for the Cloud border effect, hands them to
 * CloudPathGeometryCreator. ToCompactMarkup chooses how to read the points by the current markup's
 * BorderEffect and scales them back with ConvertMarkupPoint and DpiHelper.DpiToSText.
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
    public class PolylineMarkupGeometryConverter : MarkupGeometryConverter
    {
        public PolylineMarkup PolylineMarkup => Markup as PolylineMarkup;

        public PolylineMarkupGeometryConverter(PolylineMarkup polylineMarkup) : base(polylineMarkup)
        {
        }

        public override Path ToGeometry()
        {
            // A single point, or none, throws before any geometry is built.
            if (PolylineMarkup.Points.Length < 2)
            {
                throw new InvalidOperationException("Need at least 2 points");
            }

            var geometry = new PathGeometry();

            // BorderEffect values other than None and Cloud hit no case, so the returned Path
            // holds an empty PathGeometry.
            switch (PolylineMarkup.BorderEffect)
            {
                case BorderEffect.None:
                    {
                        var firstPoint = PolylineMarkup.Points[0];
                        // IsClosed is left false, so no edge joins the last point back to the
                        // first.
                        var pathFigure = new PathFigure { StartPoint = new Point(DpiHelper.STextToDpi(firstPoint.X), DpiHelper.STextToDpi(firstPoint.Y)) };
                        pathFigure.Segments.Add(new PolyLineSegment(PolylineMarkup.Points.Skip(1).Select(point => new Point(DpiHelper.STextToDpi(point.X), DpiHelper.STextToDpi(point.Y))), true));
                        geometry.Figures.Add(pathFigure);
                        break;
                    }

                case BorderEffect.Cloud:
                    // The false argument is the only difference from the polygon converter's cloud
                    // call, which passes true.
                    geometry = CloudPathGeometryCreator.CreateGeometry(PolylineMarkup.Points.Select(point => new Point(DpiHelper.STextToDpi(point.X), DpiHelper.STextToDpi(point.Y))).ToList(), 1, false);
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
                switch (PolylineMarkup.BorderEffect)
                {
                    case BorderEffect.None:
                        {
                            // Throws if the path holds more than one figure; Figures.Any above
                            // rules out none.
                            var pathFigure = pathGeometry.Figures.Single();
                            var convertedPoint = pathFigure.StartPoint.ConvertMarkupPoint(pageSize);
                            convertedPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float)convertedPoint.X), DpiHelper.DpiToSText((float)convertedPoint.Y)));
                            // The start point plus the first segment's points give the list back:
                            // start A with segment B, C gives A, B, C.
                            if (pathFigure.Segments.Any() && pathFigure.Segments[0] is PolyLineSegment pathFigureBody)
                            {
                                convertedPoints.AddRange(pathFigureBody.Points.Select(point => point.ConvertMarkupPoint(pageSize)).Select(converted => new MarkupPoint(DpiHelper.DpiToSText((float) converted.X), DpiHelper.DpiToSText((float) converted.Y))));
                            }

                            else
                            {
                                throw new InvalidOperationException("Path doesn't contain valid poly line geometry");
                            }

                            break;
                        }

                    case BorderEffect.Cloud:
                        // Each figure contributes only its start point, and every figure must have
                        // exactly one segment.
                        foreach (var pathFigure in pathGeometry.Figures)
                        {
                            if (pathFigure.Segments.Count != 1)
                            {
                                throw new InvalidOperationException("Path doesn't contain valid poly line geometry");
                            }
                            var convertedPoint = pathFigure.StartPoint.ConvertMarkupPoint(pageSize);
                            convertedPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float) convertedPoint.X), DpiHelper.DpiToSText((float) convertedPoint.Y)));
                        }

                        // The loop reads figure starts only, so one more point is taken from the
                        // end of the last figure's segment: three figures give four points. A
                        // segment that is not a PolyLineSegment, or that has no points, throws.
                        var lastSegmentPoints = (pathGeometry.Figures.Last().Segments.Single() as PolyLineSegment)?.Points;
                        Point lastConvertedPoint;
                        if (lastSegmentPoints != null && lastSegmentPoints.Any())
                        {
                            lastConvertedPoint = lastSegmentPoints.Last().ConvertMarkupPoint(pageSize);
                        }
                        else
                        {
                            throw new InvalidOperationException("Path doesn't contain valid poly line geometry");
                        }
                        convertedPoints.Add(new MarkupPoint(DpiHelper.DpiToSText((float) lastConvertedPoint.X), DpiHelper.DpiToSText((float) lastConvertedPoint.Y)));
                        break;

                    // Any other BorderEffect cannot be read back.
                    default: throw new InvalidOperationException($"{PolylineMarkup.BorderEffect} border effect is not supported");
                }

                // Stroke colour comes only from a SolidColorBrush; any other brush falls back to
                // the default drawing colour. The thickness is narrowed to float.
                var markupStyle = new MarkupStyle((geometry.Stroke as SolidColorBrush)?.Color.ToIntRgb() ?? AnnotationsHelper.DefaultDrawingAttributes.Color.ToIntRgb(), (float) geometry.StrokeThickness);
                return PolylineMarkup.WithStyle(markupStyle).WithPoints(convertedPoints.ToArray()).ToCompact();
            }

            throw new InvalidOperationException("Path doesn't contain valid poly line geometry");
        }
    }
}
