using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The renderer's camera: pivot point, eye direction, view direction, the view angle and the up direction.
    /// </summary>
    [Serializable]
    public class CameraPosition
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public float EyeX { get; set; }

        public float EyeY { get; set; }

        public float EyeZ { get; set; }

        public double ViewX { get; set; }

        public double ViewY { get; set; }

        public double ViewZ { get; set; }

        public float Angle { get; set; }

        public float UpX { get; set; }

        public float UpY { get; set; }

        public float UpZ { get; set; }
    }
}
