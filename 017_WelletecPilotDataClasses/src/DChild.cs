/*
 * Links a parent to one child by object id and type id, serialized with protobuf under field
 * numbers 1 and 2. Equality, hashing and both operators use both members, so the same object under
 * another type id is a different link.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Link from a parent to one child object. A value type: default(DChild) stands for "no
    /// child found".
    /// </summary>
    [ProtoContract]
    public struct DChild : IEquatable<DChild>
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public int TypeId { get; set; }

        public bool Equals(DChild other)
        {
            return ObjectId == other.ObjectId && TypeId == other.TypeId;
        }

        public override bool Equals(object obj)
        {
            return obj is DChild other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap instead of throwing in checked builds;
                // TypeId is then mixed in with XOR.
                return (ObjectId.GetHashCode() * 397) ^ TypeId;
            }
        }

        public static bool operator ==(DChild left, DChild right) => left.Equals(right);

        public static bool operator !=(DChild left, DChild right) => !left.Equals(right);

        public override string ToString()
        {
            return $"{ObjectId} (type {TypeId})";
        }
    }
}
