/*
 * Turns line geometry into point lists and builds open-arrow tip geometry for the ends of a line.
 * Point extraction flattens a geometry and reads figure start points plus line and polyline
 * segment points. GetLineDescription splits those points into the body and the tips at each end.
 * GetOpenArrowGeometry is the shared builder behind the left, right and markup ending methods: it
 * places a fixed V shape at one point and turns it to face another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class LineEnding
    {
        /// <summary>
        /// Adds the figure's start point again for every segment, so a figure with two segments
        /// yields its start twice; any other segment kind contributes only that start point.
        /// </summary>
        public static List<Point> ExtraxctPoints(Geometry geometry)
        {
            var points = new List<Point>();
            foreach (var figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                foreach (var segment in figure.Segments)
                {
                    points.Add(figure.StartPoint);
                    if (segment as LineSegment != null)
                    {
                        points.Add((segment as LineSegment).Point);
                    }
                    if (segment as PolyLineSegment != null)
                    {
                        points.AddRange((segment as PolyLineSegment).Points);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// The very first segment across all figures becomes the line body. Each later segment is a
        /// tip: it is sorted left if its points include the body's first point and right otherwise.
        /// Example: for a body (0,0)-(10,0), a tip figure starting at (9,-5) that passes through
        /// (0,0) goes left.
        /// </summary>
        public static LineDescription GetLineDescription(Geometry geometry)
        {
            var points = new List<Point>();
            var LineBody = new List<Point>();
            var LeftLineEnding = new List<Point>();
            var RightLineEnding = new List<Point>();
            var i = 0;
            foreach (var figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                foreach (var segment in figure.Segments)
                {
                    // The buffer is cleared before each segment; AddRange copies its points out,
                    // so clearing does not alter the lists filled earlier.
                    points.Clear();
                    points.Add(figure.StartPoint);
                    var line = segment as LineSegment;
                    if (line != null)
                    {
                        points.Add(line.Point);
                    }
                    var polyLineSegment = segment as PolyLineSegment;
                    if (polyLineSegment != null)
                    {
                        points.AddRange(polyLineSegment.Points);
                    }

                    if (i == 0)
                    {
                        LineBody.AddRange(points);
                    }
                    else
                    {
                        if (points.Contains(LineBody[0]))
                        {
                            LeftLineEnding.AddRange(points);
                        }
                        else
                        {
                            RightLineEnding.AddRange(points);
                        }
                    }
                    ++i;
                }
            }

            return new LineDescription(LineBody, LeftLineEnding, RightLineEnding);
        }

        /// <summary>
        /// Holds the three lists produced by GetLineDescription; the constructor keeps the given
        /// list references rather than copies.
        /// </summary>
        public class LineDescription
        {
            public List<Point> LineBody { get; }

            public List<Point> LeftLineEnding { get; }

            public List<Point> RightLineEnding { get; }
            public LineDescription(List<Point> lineBody, List<Point> leftLineEnding, List<Point> rightLineEnding)
            {
                LineBody = lineBody;
                LeftLineEnding = leftLineEnding;
                RightLineEnding = rightLineEnding;
            }
        }

        /// <summary>
        /// Draws a V with its tip at the origin and arms running to (9,5) and (9,-5). It then
        /// scales the V, moves the tip to (x2,y2) and rotates it there by the direction from
        /// (x2,y2) toward (x1,y1), so the arms point back along the line. Example: (x1,y1)=(0,0)
        /// and (x2,y2)=(10,0) give atan2(0,-10)=180 degrees, which puts the tip at (10,0) and the
        /// arm ends at (1,5) and (1,-5).
        /// </summary>
        private static Geometry GetOpenArrowGeometry(double x1, double y1, double x2, double y2,
            Transform scaleTransform)
        {
            // Задаем длину линии стрелки = 9 и угол наклона 29 град(180*atan(5/9)/Pi).
            const double a0 = 0;
            const double b0 = 0;
            const double a1 = 9;
            const double b1 = 5;
            const double a2 = 9;
            const double b2 = -5;

            // Задаем геометрию стрелки
            var lineSegment1 = new LineSegment(new Point(a0, b0), true);
            var lineSegment2 = new LineSegment(new Point(9, 5), true);
            var pathFigure = new PathFigure(new Point(a2, b2), new List<PathSegment>() { lineSegment1, lineSegment2 }, false);
            var myPathGeometry = new PathGeometry(new List<PathFigure>() { pathFigure });
            var geometry = myPathGeometry.GetFlattenedPathGeometry();

            var z = (float)(x1 - x2);

            var angle = Math.Atan2((float)(y1 - y2), z) * 180 / Math.PI;
            var transformGroup = new TransformGroup();
            var rotateTransform = new RotateTransform(angle, x2, y2);
            var translateTransform = new TranslateTransform(x2, y2);
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(translateTransform);
            transformGroup.Children.Add(rotateTransform);

            geometry.Transform = transformGroup;

            return geometry;
        }

        /// <summary>
        /// The first point starts an open figure and the rest form one polyline. An empty list
        /// makes GetRange throw, and a single point gives a figure with no length.
        /// </summary>
        public static Geometry GetLineBodyGeometry(List<Point> lineBody, Transform transform)
        {
            var lineSegment = new PolyLineSegment(lineBody.GetRange(1, lineBody.Count - 1), true);
            var pathFigure = new PathFigure(lineBody[0], new List<PathSegment>() { lineSegment }, false);
            var myPathGeometry = new PathGeometry(new List<PathFigure>() { pathFigure });
            myPathGeometry.Transform = transform;
            return myPathGeometry;
        }

        /// <summary>
        /// Only LeftArrow and Both draw a tip; every other type gets an empty geometry rather than
        /// null.
        /// </summary>
        public static Geometry GetLeftLineEnding(LineEndingType type, double x1, double y1, double x2, double y2,
            ScaleTransform scaleTransform)
        {
            switch (type)
            {
                case LineEndingType.LeftArrow:
                case LineEndingType.Both:
                    {
                        return GetOpenArrowGeometry(x1, y1, x2, y2, scaleTransform);
                    }
                default:
                    return new PathGeometry();
            }
        }

        /// <summary>
        /// Mirror of GetLeftLineEnding that draws a tip only for RightArrow and Both.
        /// </summary>
        public static Geometry GetRightLineEnding(LineEndingType type, double x1, double y1, double x2, double y2,
            ScaleTransform scaleTransform)
        {
            switch (type)
            {
                case LineEndingType.RightArrow:
                case LineEndingType.Both:
                    {
                        return GetOpenArrowGeometry(x1, y1, x2, y2, scaleTransform);
                    }
                default:
                    return new PathGeometry();
            }
        }

        /// <summary>
        /// Returns the start tip first and the end tip second; a None ending yields an empty
        /// geometry, and any type other than None or OpenArrow throws.
        /// </summary>
        public static IEnumerable<Geometry> GetMarkupLineEndings(
            MarkupLineEndings startLineEndingType,
            MarkupLineEndings endLineEndingType,
            Point startPoint,
            Point endPoint)
        {
            // The end tip is built first, so when both types are unsupported the exception names
            // the end type. Each tip sits at its own point and faces the other one.
            var rightTip = endLineEndingType switch
            {
                MarkupLineEndings.None => new PathGeometry(),
                MarkupLineEndings.OpenArrow => GetOpenArrowGeometry(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y,
                    new ScaleTransform()),
                _ => throw new NotSupportedException($"'{endLineEndingType}' markup line ending type is not supported")
            };
            var leftTip = startLineEndingType switch
            {
                MarkupLineEndings.None => new PathGeometry(),
                MarkupLineEndings.OpenArrow => GetOpenArrowGeometry(endPoint.X, endPoint.Y, startPoint.X, startPoint.Y,
                    new ScaleTransform()),
                _ => throw new NotSupportedException($"'{startLineEndingType}' markup line ending type is not supported")
            };

            return new[] { leftTip, rightTip };
        }

        /// <summary>
        /// The tip goes at the first body point, turned to face the second, so the list needs at
        /// least two points.
        /// </summary>
        public static Geometry GetLeftArrowGeometry(List<Point> lineBody, LineEndingType type)
        {
            return GetLeftLineEnding(type, lineBody[1].X, lineBody[1].Y, lineBody[0].X, lineBody[0].Y, new ScaleTransform());
        }

        /// <summary>
        /// Uses the last two points and places the tip at the last one, facing the point before it.
        /// </summary>
        public static Geometry GetRightArrowGeometry(List<Point> lineBody, LineEndingType type)
        {
            return GetRightLineEnding(type, lineBody[lineBody.Count - 2].X, lineBody[lineBody.Count - 2].Y, lineBody.Last().X, lineBody.Last().Y, new ScaleTransform());
        }
    }
}
