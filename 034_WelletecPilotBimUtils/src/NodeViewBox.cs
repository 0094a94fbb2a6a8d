namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The bounding box of scene elements: its lowest and highest corners.
    /// </summary>
    public class NodeViewBox
    {
        public Point3dfm MinPoint { get; set; }

        public Point3dfm MaxPoint { get; set; }
    }
}
