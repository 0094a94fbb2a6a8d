using System;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    /// <summary>
    /// One placed, coloured use of a mesh definition.
    /// </summary>
    public class MeshInstance : IMeshInstance
    {
        public MeshInstance(Guid meshId, Guid modelPartId, Color color, Matrix4x4 placement)
        {
            MeshDefinitionId = new MeshDefinitionId(meshId, modelPartId);
            Color = color;
            Placement = placement;
        }

        public IMeshDefinitionId MeshDefinitionId { get; }

        public Color Color { get; }

        public Matrix4x4 Placement { get; }

        /// <summary>
        /// Equality compares only colour and placement; the mesh definition id is ignored, so
        /// instances of different meshes can be equal.
        /// </summary>
        protected bool Equals(MeshInstance other)
        {
            return Color.Equals(other.Color) && Placement.Equals(other.Placement);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MeshInstance)obj);
        }

        public override int GetHashCode()
        {
            // 397 is just a multiplier mixing the two hashes, consistent with the fields used in
            // equality.
            return (Color.GetHashCode() * 397) ^ Placement.GetHashCode();
        }
    }
}
