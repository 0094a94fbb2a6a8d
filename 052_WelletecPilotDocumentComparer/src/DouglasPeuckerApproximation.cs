/*
 * Reduces a polyline to fewer points with the Douglas-Peucker scheme. The public overload seeds
 * the kept-index list with the two endpoints. The private overload then recursively adds the point
 * farthest from each chord while that point lies beyond the tolerance. Finally the indices are
 * sorted so the result keeps the input order, with PerpendicularDistance supplying each chord
 * distance.
 */
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.DocumentComparer
{
    internal class DouglasPeuckerApproximation
    {
        public List<Point> DouglasPeuckerReduction
            (List<Point> points, double tolerance)
        {
            // Null, or a list with fewer than three points, comes back as the same instance, since
            // there is nothing between the endpoints to drop.
            if (points == null || points.Count < 3)
                return points;

            var firstPoint = 0;
            var lastPoint = points.Count - 1;
            var pointIndexsToKeep = new List<int>();

            //Add the first and last index to the keepers
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);

            DouglasPeuckerReduction(points, firstPoint, lastPoint,
            tolerance, ref pointIndexsToKeep);

            var returnPoints = new List<Point>();
            // Recursion adds indices depth-first rather than in order, so sorting restores the
            // original sequence of points.
            pointIndexsToKeep.Sort();
            foreach (var index in pointIndexsToKeep)
            {
                returnPoints.Add(points[index]);
            }

            return returnPoints;
        }

        private void DouglasPeuckerReduction(List<Point> points, 
            int firstPoint, int lastPoint, double tolerance, 
            ref List<int> pointIndexsToKeep)
        {
            var maxDistance = 0.0;
            var indexFarthest = 0;

            // The scan includes firstPoint itself, whose distance from the chord is zero, so it
            // never becomes the farthest point.
            for (var index = firstPoint; index < lastPoint; index++)
            {
                var distance = PerpendicularDistance
                    (points[firstPoint], points[lastPoint], points[index]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // Splitting at the farthest point and recursing on both halves stops once no interior
            // point of a span is farther from its chord than the tolerance.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                //Add the largest point that exceeds the tolerance
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint,
                indexFarthest, tolerance, ref pointIndexsToKeep);
                DouglasPeuckerReduction(points, indexFarthest,
                lastPoint, tolerance, ref pointIndexsToKeep);
            }
        }

        /// <summary>
        /// The distance of a point from a line made from point1 and point2.
        /// </summary>
        /// <param name="point1">Point1</param>
        /// <param name="point2">Point2</param>
        /// <param name="point">Point</param>
        private double PerpendicularDistance
            (Point point1, Point point2, Point point)
        {
            // Twice the triangle's area divided by the base length gives its height; e.g.
            // (0,0),(4,0),(2,3) gives area 6 and base 4, so 6/4*2 = 3.
            var area = System.Math.Abs(0.5 * (point1.X * point2.Y + point2.X * point.Y + point.X * point1.Y
                - point2.X * point1.Y - point.X * point2.Y - point1.X * point.Y));
            var bottom = System.Math.Sqrt(System.Math.Pow(point1.X - point2.X, 2) + System.Math.Pow(point1.Y - point2.Y, 2));

            return area / bottom * 2;
        }
    }
}
