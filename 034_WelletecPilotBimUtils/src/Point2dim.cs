namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A point on the render area, in pixels.
    /// </summary>
    public class Point2dim
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
