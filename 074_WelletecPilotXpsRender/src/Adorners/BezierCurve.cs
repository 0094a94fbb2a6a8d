/*
 * Turns a list of points into a chain of cubic Bezier segments, one for each consecutive pair, so
 * the curve passes through every input point. Each segment's control points are placed from the
 * neighbours of its two end points. A closed curve wraps those neighbours around the loop, while
 * an open curve pins its first and last control points to the end points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class BezierCurve
    {
        public class BeizerCurveSegment
        {
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            public Point FirstControlPoint { get; set; }
            public Point SecondControlPoint { get; set; }
        }

        /// <summary>
        /// Returns null, not an empty list, for fewer than three points. For a closed curve the
        /// caller's list is changed by appending the first point, so n points give n segments; an
        /// open curve gives n minus 1.
        /// </summary>
        public static List<BeizerCurveSegment> InterpolatePointWithBeizerCurves(List<Point> points, bool isClosedCurve)
        {
            if (points.Count < 3)
            {
                return null;
            }

            var segments = new List<BeizerCurveSegment>();
            if (isClosedCurve)
            {
                points.Add(points.First());
            }           

            for (var i = 0; i < points.Count - 1; i++)
            {
                var currentPointX = points[i].X;
                var currentPointY = points[i].Y;
                var nextPointX = points[i + 1].X;
                var nextPointY = points[i + 1].Y;

                double previousPointX;
                double previousPointY;
                if (i == 0)
                {
                    if (isClosedCurve)
                    {
                        // After the append, this is the last original point, which comes before
                        // the first point on a closed loop.
                        var penultimatePoint = points[points.Count - 2];
                        previousPointX = penultimatePoint.X;
                        previousPointY = penultimatePoint.Y;
                    }
                    else
                    {
                        // An open start has no predecessor, so the current point stands in and
                        // length1 becomes zero.
                        var currentPoint = points[i];
                        previousPointX = currentPoint.X;
                        previousPointY = currentPoint.Y;
                    }
                }
                else
                {
                    previousPointX = points[i - 1].X;
                    previousPointY = points[i - 1].Y;
                }

                double afterNextPointnX;
                double afterNextPointY;
                if (i == points.Count - 2)
                {
                    if (isClosedCurve)
                    {
                        // Index 1 is the point after the duplicated start, so the loop also wraps
                        // at its far end.
                        var second = points[1];
                        afterNextPointnX = second.X;
                        afterNextPointY = second.Y;
                    }
                    else
                    {
                        // An open end has no successor, so length3 becomes zero.
                        var nextPoint = points[i + 1];
                        afterNextPointnX = nextPoint.X;
                        afterNextPointY = nextPoint.Y;
                    }

                }
                else
                {
                    afterNextPointnX = points[i + 2].X;
                    afterNextPointY = points[i + 2].Y;
                }

                var slopne1 = (previousPointX + currentPointX) / 1.33;
                var slopne2 = (previousPointY + currentPointY) / 1.33;
                var slopne3 = (currentPointX + nextPointX) / 1.33;
                var slopne4 = (currentPointY + nextPointY) / 1.33;
                var slopne5 = (nextPointX + afterNextPointnX) / 1.33;
                var slopne6 = (nextPointY + afterNextPointY) / 1.33;

                var length1 = Math.Sqrt((currentPointX - previousPointX) * (currentPointX - previousPointX) +
                                                (currentPointY - previousPointY) * (currentPointY - previousPointY));
                var length2 = Math.Sqrt((nextPointX - currentPointX) * (nextPointX - currentPointX) +
                                                (nextPointY - currentPointY) * (nextPointY - currentPointY));
                var length3 = Math.Sqrt((afterNextPointnX - nextPointX) * (afterNextPointnX - nextPointX) +
                                                (afterNextPointY - nextPointY) * (afterNextPointY - nextPointY));
                // Splits by segment length so longer sides pull the tangent more; when both sides
                // have zero length the sums being blended are equal, so any portion gives the same result.
                var firstPortion = (length1 + length2) > 0 ? length1 / (length1 + length2) : 0;
                var secondPortion = (length2 + length3) > 0 ? length2 / (length2 + length3) : 0;
                var temp1 = slopne1 + (slopne3 - slopne1) * firstPortion;
                var temp2 = slopne2 + (slopne4 - slopne2) * firstPortion;
                var temp3 = slopne3 + (slopne5 - slopne3) * secondPortion;
                var temp4 = slopne4 + (slopne6 - slopne4) * secondPortion;

                // Simplified, the first control is current + 0.8 × (1 − firstPortion) × (next −
                // previous) / 1.33, and the second is next − 0.8 × secondPortion × (afterNext −
                // current) / 1.33. Each control point therefore moves along the line through its
                // point's two neighbours.
                var firstPointA = temp1 + (slopne3 - temp1) * 0.8 + currentPointX - temp1;
                var firstPointB = temp2 + (slopne4 - temp2) * 0.8 + currentPointY - temp2;
                var secondPointA = temp3 + (slopne3 - temp3) * 0.8 + nextPointX - temp3;
                var secondPointB = temp4 + (slopne4 - temp4) * 0.8 + nextPointY - temp4;

                // Example, open (0,0),(10,0),(20,0): segment 0 gets first control (0,0) and second
                // x = 10 − 0.8 × 0.5 × 20 / 1.33 ≈ 3.98; segment 1 gets first x ≈ 16.02 and second
                // control (20,0).
                segments.Add(new BeizerCurveSegment
                {
                    StartPoint = new Point(currentPointX, currentPointY),
                    EndPoint = new Point(nextPointX, nextPointY),
                    FirstControlPoint = (i == 0 && !isClosedCurve) ? new Point(currentPointX, currentPointY) : new Point(firstPointA, firstPointB),
                    SecondControlPoint = (i == (points.Count - 2) && !isClosedCurve) ? new Point(nextPointX, nextPointY) : new Point(secondPointA, secondPointB),
                });
            }

            return segments;
        }
    }
}
