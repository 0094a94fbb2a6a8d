/*
 * Describes one detected collision between two model elements: their ids, types and model part
 * references, along with the cluster id, time, weak flag, mesh, transformation, state, counter and
 * volume. Four obsolete members name their replacements. It also implements the DTO and cloning
 * interfaces for Collision.
 */
using System;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils
{
    public interface ICollision : IProvideDto<Collision>, IClonableTo<Collision>
    {
        Guid Id { get; set; }

        CollisionId ClusterId { get; }

        IfcNodeId FirstElementId { get; }

        IfcNodeId SecondElementId { get; }

        string FirstType { get; }

        string SecondType { get; }
        
        DateTime DateUtc { get; }

        bool IsWeak { get; }

        ModelMesh Mesh { get; }

        double[] Transformation { get; }

        Guid StateId { get; }

        string Counter { get; set; }

        double Volume { get; set; }

        int FirstModelPartReference { get; }

        int SecondModelPartReference { get; }

        [Obsolete("Use new FirstElementId property.")]
        Guid FirstId { get; }

        [Obsolete("Use new SecondElementId property.")]
        Guid SecondId { get; }

        [Obsolete("Use new Counter property.")]
        string Description { get; }

        [Obsolete("Use new Mesh property.")]
        ModelMesh[] Meshes { get; }

        int GetTransformationHashCode();
    }
}
