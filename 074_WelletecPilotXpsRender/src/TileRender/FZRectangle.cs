/*
 * Axis-aligned float rectangle given by corners X0,Y0 and X1,Y1, with width and height taken as
 * differences, intersection, inclusive containment tests and conversion to a Quad2D.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public struct FZRectangle
    {
        public float X0;
        public float Y0;
        public float X1;
        public float Y1;

        public float Width
        {
            // Negative when X1 lies left of X0, because nothing here reorders the corners.
            get { return X1 - X0; }
        }

        public float Height
        {
            get { return Y1 - Y0; }
        }

        public FZRectangle(float x0, float y0, float x1, float y1)
        {
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
        }

        public FZRectangle(double x0, double y0, double x1, double y1)
        {
            X0 = (float) x0;
            Y0 = (float) y0;
            X1 = (float) x1;
            Y1 = (float) y1;
        }

        public FZRectangle Intersect(FZRectangle other)
        {
            float x0 = Math.Max(X0, other.X0);
            float y0 = Math.Max(Y0, other.Y0);
            float x1 = Math.Min(X1, other.X1);
            float y1 = Math.Min(Y1, other.Y1);

            // Overlap with zero or negative extent becomes the all-zero rectangle. For example,
            // (0,0,10,10) with (10,0,20,10) gives x0 = x1 = 10, so the result is empty rather than
            // a zero-width strip.
            return x1 <= x0 || y1 <= y0 ? new FZRectangle(0f, 0f, 0f, 0f) : new FZRectangle(x0, y0, x1, y1);
        }

        public bool Contains(FZRectangle other)
        {
            return other.X0 >= X0 && other.X1 <= X1 && other.Y0 >= Y0 && other.Y1 <= Y1;
        }

        public bool Contains(Point2D point)
        {
            // Edges are inclusive, so a point lying exactly on the boundary counts as inside.
            return point.X >= X0 && point.X <= X1 && point.Y >= Y0 && point.Y <= Y1;
        }

        public Quad2D ToQuad()
        {
            // Corners are passed starting at (X0,Y1) and going round through (X0,Y0), (X1,Y0) and
            // (X1,Y1).
            return new Quad2D(new Point2D(X0, Y1), new Point2D(X0, Y0), new Point2D(X1, Y0), new Point2D(X1, Y1));
        }
    }
}
