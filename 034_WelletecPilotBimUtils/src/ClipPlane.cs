using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A section plane of the scene: a point on the plane and its normal.
    /// </summary>
    [Serializable]
    public class ClipPlane
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double NormalX { get; set; }

        public double NormalY { get; set; }

        public double NormalZ { get; set; }
    }
}
