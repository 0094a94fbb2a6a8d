using System.Runtime.InteropServices;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Four corners of a text or selection area as the native renderer gives them (fz_quad: ul,
    /// ur, ll, lr, in that order in memory; the layout must match the native one). The page's Y
    /// axis points down, so the lower corners have the larger Y. The constructor takes the corners
    /// in drawing order: lower-left, upper-left, upper-right, lower-right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Quad2D
    {
        public Point2D Ul;
        public Point2D Ur;
        public Point2D Ll;
        public Point2D Lr;

        public Quad2D(Point2D ll, Point2D ul, Point2D ur, Point2D lr)
        {
            Ll = ll;
            Ul = ul;
            Ur = ur;
            Lr = lr;
        }
    }
}
