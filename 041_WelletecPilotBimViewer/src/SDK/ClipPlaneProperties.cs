using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.SDK
{
    /// <summary>
    /// Section box side properties
    /// </summary>
    public class ClipPlaneProperties : IClipPlaneProperties
    {
        /// <summary>
        /// Point X
        /// </summary>
        public float X { get; }
        /// <summary>
        /// Point Y
        /// </summary>
        public float Y { get; }
        /// <summary>
        /// Point Z
        /// </summary>
        public float Z { get; }
        /// <summary>
        /// Normal X
        /// </summary>
        public float NormalX { get; }
        /// <summary>
        /// Normal Y
        /// </summary>
        public float NormalY { get; }
        /// <summary>
        /// Normal Z
        /// </summary>
        public float NormalZ { get; }

        /// <summary>
        /// Constructor of <see cref="ClipPlaneProperties"/>
        /// </summary>
        /// <param name="clipPlane">Custom section box side</param>
        public ClipPlaneProperties(Welletec.Pilot.BimUtils.ClipPlane clipPlane)
        {
            // Every component is narrowed to float, so a point near 1,000,000 keeps only a step of
            // 0.0625 and may shift slightly.
            X = (float)clipPlane.X;
            Y = (float)clipPlane.Y;
            Z = (float)clipPlane.Z;
            // The normal is copied as is, with no normalization, so its length is whatever the
            // source held.
            NormalX = (float)clipPlane.NormalX;
            NormalY = (float)clipPlane.NormalY;
            NormalZ = (float)clipPlane.NormalZ;
        }
    }
}
