namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The model's origin taken from its site or building placement; stored as JSON in the model
    /// part attribute virtualOrigin.
    /// </summary>
    public class VirtualOrigin
    {
        public static VirtualOrigin Zero => new VirtualOrigin();

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public bool HasSite { get; set; }

        public bool HasBuilding { get; set; }

        public Vector3d ToVector3d() => new Vector3d(X, Y, Z);
    }
}
