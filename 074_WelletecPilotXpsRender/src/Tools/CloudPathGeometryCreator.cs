/*
 * Turns a polyline into a cloud-like outline made of small bulging arcs. For each edge between
 * consecutive points, plus the edge back to the first point when isClosed is set, CreateGeometry
 * adds one open PathFigure of quadratic Bezier bumps, so the edges are separate figures rather
 * than one connected path. ComputeCentroid averages all input points, and each edge bends its
 * bumps to the side facing away from that average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class CloudPathGeometryCreator
    {
        private const int RADIUS = 10;

        public static PathGeometry CreateGeometry(IReadOnlyList<Point> points, double scaleFactor = 1.0, bool isClosed = false)
        {
            // With fewer than two points there is no edge, so ComputeCentroid is never reached
            // with an empty list.
            if (points.Count < 2)
            {
                return new PathGeometry();
            }
            var arcRadius = RADIUS * scaleFactor;
            // With scaleFactor 1 the control points sit 10 units off the edge and bumps are about
            // 11 units long; a Bezier whose control point is offset by r peaks at r/2, so each
            // bump rises 5 units.
            var spacing   = arcRadius * 1.1;   

            var centroid    = ComputeCentroid(points);
            var pathGeometry = new PathGeometry();
            Point current = points.First();

            foreach (var next in isClosed ? points.Skip(1).Append(current) : points.Skip(1))
            {
                double dx  = next.X - current.X;
                double dy  = next.Y - current.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);
                double angle = Math.Atan2(dy, dx);

                double normalAngle = angle + Math.PI / 2.0;

                double nx = Math.Cos(normalAngle);
                double ny = Math.Sin(normalAngle);

                double cmx = (current.X + next.X) / 2.0;
                double cmy = (current.Y + next.Y) / 2.0;

                double testNx = centroid.X - cmx;
                double testNy = centroid.Y - cmy;  

                int arcDir = 1;  

                // (nx, ny) is the edge direction turned by +90 degrees; a positive dot product
                // with the vector from the edge midpoint to the centroid means the normal faces
                // inward, so the direction is flipped to push bumps outward.
                if((nx  *testNx + ny * testNy) > 0)
                {
                    arcDir = -1; 
                }

                // Example: an edge 100 long at spacing 11 gives floor(9.09) = 9 bumps, and a
                // 15-long edge gives 1, raised to the minimum of 2. Two equal consecutive points
                // give len 0, and the edge still gets two bumps that start and end on that point.
                int count = Math.Max(2, (int)Math.Floor(len / spacing));

                var fig = new PathFigure();
                bool first = true;

                for (int i = 0; i < count; i++)
                {
                    double t1 = (double)i / count;
                    double t2 = (double)(i + 1) / count;

      
                    double x1 = current.X + dx * t1, y1 = current.Y + dy * t1;
                    double x2 = current.X + dx * t2, y2 = current.Y + dy * t2;

                    double midX = (x1 + x2) / 2.0;
                    double midY = (y1 + y2) / 2.0;

            
                    double cpx = midX + nx * arcRadius * arcDir;
                    double cpy = midY + ny * arcRadius * arcDir;

                    if (first)
                    {
                        fig.StartPoint = new Point(x1, y1);
                        first = false;
                    }

                    var seg = new QuadraticBezierSegment
                    {
                        Point1 = new Point(cpx, cpy),
                        Point2 = new Point(x2, y2)
                    };
                    fig.Segments.Add(seg);
                }

                fig.IsClosed = false;
                pathGeometry.Figures.Add(fig);
                current = next;
            }

            return pathGeometry;
        }

        private static Point ComputeCentroid(IReadOnlyList<Point> points)
        {
            double sumX = 0, sumY = 0;

            foreach(var p in points)
            {
                sumX += p.X;
                sumY += p.Y;
            }

            return new Point(sumX / points.Count, sumY / points.Count);
        }
    }
}
