using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One side of a link between two objects; both objects hold a DRelation with the same Id.
    /// A value type: default(DRelation) stands for "no relation found".
    /// </summary>
    [ProtoContract]
    public struct DRelation : IEquatable<DRelation>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public Guid TargetId { get; set; }

        [ProtoMember(3)]
        public RelationType Type { get; set; }

        [ProtoMember(4)]
        public string Name { get; set; }

        /// <summary>
        /// Creation time of the target's file snapshot the relation points at.
        /// </summary>
        [ProtoMember(5)]
        public DateTime VersionId { get; set; }

        /// <summary>
        /// The relation this one was copied from, or Guid.Empty for an original.
        /// </summary>
        [ProtoMember(6)]
        public Guid SourceRelationId { get; set; }

        public bool Equals(DRelation other)
        {
            return Id == other.Id && TargetId == other.TargetId && Type == other.Type &&
                   string.Equals(Name, other.Name) && VersionId == other.VersionId &&
                   SourceRelationId == other.SourceRelationId;
        }

        public override bool Equals(object obj)
        {
            return obj is DRelation other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = Id.GetHashCode();
                hash = (hash * 397) ^ TargetId.GetHashCode();
                hash = (hash * 397) ^ (int)Type;
                hash = (hash * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hash = (hash * 397) ^ VersionId.GetHashCode();
                hash = (hash * 397) ^ SourceRelationId.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(DRelation left, DRelation right) => left.Equals(right);

        public static bool operator !=(DRelation left, DRelation right) => !left.Equals(right);
    }
}
