/*
 * Places one mesh definition with a colour and a placement matrix, wrapping the mesh and model
 * part ids into a MeshDefinitionId. Instances compare by value over all four values, so equal
 * instances can be matched in hashed collections.
 */
using System;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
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
        /// Equality compares the mesh definition id, colour and placement.
        /// </summary>
        protected bool Equals(MeshInstance other)
        {
            return MeshDefinitionId.MeshId.Equals(other.MeshDefinitionId.MeshId) && MeshDefinitionId.ModelPartId.Equals(other.MeshDefinitionId.ModelPartId) && Color.Equals(other.Color) && Placement.Equals(other.Placement);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // An exact runtime type match is required, so a derived instance never equals a base
            // one even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MeshInstance)obj);
        }

        /// <summary>
        /// ModelPartId takes part in Equals but not in the hash. Equal instances still hash alike,
        /// because the hash uses only fields that Equals also compares.
        /// </summary>
        public override int GetHashCode()
        {
            // 397 is just a multiplier mixing the hashes, consistent with the fields used in
            // equality.
            return (((MeshDefinitionId.MeshId.GetHashCode() * 397) ^ Color.GetHashCode()) * 397) ^ Placement.GetHashCode();
        }
    }
}
