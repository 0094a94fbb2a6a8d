using System.Runtime.InteropServices;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// A point on a page as the native renderer gives it (fz_point: x, y as floats); the layout
    /// must match the native one, since snap_selection returns it by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point2D
    {
        public float X;
        public float Y;

        public Point2D(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
