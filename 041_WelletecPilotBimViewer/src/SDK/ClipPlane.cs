using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.SDK
{
    /// <summary>
    /// Section box side
    /// </summary>
    public class ClipPlane : IClipPlane
    {
        /// <summary>
        /// Section box side id
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// Section box side properties
        /// </summary>
        public IClipPlaneProperties Properties { get; }

        /// <summary>
        /// Constructor of <see cref="ClipPlane"/>
        /// </summary>
        /// <param name="id">Section box side id</param>
        /// <param name="clipPlane">Custom section box side</param>
        public ClipPlane(uint id, Welletec.Pilot.BimUtils.ClipPlane clipPlane)
        {
            // The id is passed in by the caller and is not taken from the source plane.
            Id = id;
            // Properties are copied once here, so later changes to the source plane do not reach
            // this object.
            Properties = new ClipPlaneProperties(clipPlane);
        }
    }
}
