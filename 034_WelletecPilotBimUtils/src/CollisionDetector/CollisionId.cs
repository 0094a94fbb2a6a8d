/*
 * Orders an IFC node pair by NodeId, larger first, so both argument orders give the same FirstId
 * and SecondId. The class keeps reference equality, so Key flattens the pair into a four-Guid
 * tuple for comparing by value.
 */
using System;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class CollisionId
    {
        public CollisionId(IfcNodeId id1, IfcNodeId id2)
        {
            // When the NodeIds are equal, id1 stays first.
            if (id1.NodeId.CompareTo(id2.NodeId) >= 0)
            {
                FirstId = id1;
                SecondId = id2;
            }
            else
            {
                FirstId = id2;
                SecondId = id1;
            }
        }

        public IfcNodeId FirstId { get; }
        public IfcNodeId SecondId { get;}

        public (Guid, Guid, Guid, Guid) Key => (FirstId.ModelPartId, FirstId.NodeId, SecondId.ModelPartId, SecondId.NodeId);

        public override string ToString()
        {
            return $"{FirstId.ModelPartId}:{FirstId.NodeId} {SecondId.ModelPartId}:{SecondId.NodeId}";
        }
    }
}
