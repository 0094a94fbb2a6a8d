namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// A marked area of a document page, in page units: its top left corner and its size. The
    /// preview outlines it (NodeAdorner) when a search hit or a linked object points there.
    /// </summary>
    public class NodePoint
    {
        public NodePoint(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public NodePoint(NodePoint other)
            : this(other.X, other.Y, other.Width, other.Height)
        {
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
