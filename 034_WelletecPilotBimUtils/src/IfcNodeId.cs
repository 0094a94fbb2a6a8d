/*
 * Identifies an element by its node id paired with its model part id, serialized by protobuf-net
 * as fields 1 and 2; two ids are equal only when both Guids match.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// An element id together with the model part it belongs to.
    /// </summary>
    [ProtoContract]
    public struct IfcNodeId : IEquatable<IfcNodeId>
    {
        /// <summary>
        /// Equal to default(IfcNodeId), because both Guids are then Guid.Empty; IsEmpty is true for
        /// either.
        /// </summary>
        public static readonly IfcNodeId Empty = new IfcNodeId(Guid.Empty, Guid.Empty);

        public IfcNodeId(Guid nodeId, Guid modelPartId)
        {
            NodeId = nodeId;
            ModelPartId = modelPartId;
        }

        [ProtoMember(1)]
        public Guid NodeId { get; set; }

        [ProtoMember(2)]
        public Guid ModelPartId { get; set; }

        public bool IsEmpty => NodeId == Guid.Empty && ModelPartId == Guid.Empty;

        public bool Equals(IfcNodeId other)
        {
            return NodeId.Equals(other.NodeId) && ModelPartId.Equals(other.ModelPartId);
        }

        public override bool Equals(object obj)
        {
            return obj is IfcNodeId other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies the first hash by 397 and XORs in the second; overflow wraps inside
                // unchecked.
                return (NodeId.GetHashCode() * 397) ^ ModelPartId.GetHashCode();
            }
        }

        public static bool operator ==(IfcNodeId a, IfcNodeId b) => a.Equals(b);

        public static bool operator !=(IfcNodeId a, IfcNodeId b) => !a.Equals(b);

        public override string ToString()
        {
            // Prints the model part id first, then the node id, joined by a colon.
            return $"{ModelPartId}:{NodeId}";
        }
    }
}
