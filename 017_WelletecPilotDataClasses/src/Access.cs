/*
 * Describes one access grant. It is serialised with protobuf-net under fixed member numbers, and
 * it compares by value. Null and empty TypeIds both mean every type, so Equals, GetHashCode and
 * ToString all treat them alike. Equals and the hash also depend on the order of the type ids.
 */
using System;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// What an access record grants: the level, until when, how far down the tree it is inherited,
    /// whether it allows or denies, and optionally the object types it is limited to (null or
    /// empty TypeIds means every type).
    /// </summary>
    [ProtoContract]
    public struct Access : IEquatable<Access>
    {
        /// <summary>
        /// True maps to InheritUntilSecret and false to None, so the bool form cannot express any
        /// other inheritance.
        /// </summary>
        public Access(AccessLevel accessLevel, DateTime validThrough, bool isInheritable)
            : this(accessLevel, validThrough, isInheritable ? AccessInheritance.InheritUntilSecret : AccessInheritance.None)
        {
        }

        public Access(AccessLevel accessLevel, DateTime validThrough, AccessInheritance inheritance,
            AccessType type = AccessType.Allow, int[] typeIds = null)
        {
            AccessLevel = accessLevel;
            ValidThrough = validThrough;
            Inheritance = inheritance;
            Type = type;
            TypeIds = typeIds;
        }

        /// <summary>
        /// The protobuf member numbers identify fields in serialised data; renumbering them breaks
        /// reading data already stored or sent.
        /// </summary>
        [ProtoMember(1)]
        public AccessLevel AccessLevel { get; set; }

        [ProtoMember(2)]
        public DateTime ValidThrough { get; set; }

        [ProtoMember(3)]
        public AccessInheritance Inheritance { get; set; }

        [ProtoMember(4)]
        public AccessType Type { get; set; }

        [ProtoMember(5)]
        public int[] TypeIds { get; set; }

        /// <summary>
        /// Any inheritance but None counts as inheritable.
        /// </summary>
        public bool IsInheritable => Inheritance != AccessInheritance.None;

        public bool IsValidForever()
        {
            // Only the exact DateTime.MaxValue counts; any earlier date, however far off, is not
            // forever.
            return ValidThrough == DateTime.MaxValue;
        }

        public bool Equals(Access other)
        {
            // All five members must match, and TypeIds must also match in order, so [1,2] and
            // [2,1] are unequal.
            return AccessLevel == other.AccessLevel && ValidThrough == other.ValidThrough &&
                   Inheritance == other.Inheritance && Type == other.Type && TypeIdsEqual(TypeIds, other.TypeIds);
        }

        /// <summary>
        /// Null and empty both mean "every type", so they compare equal.
        /// </summary>
        private static bool TypeIdsEqual(int[] a, int[] b)
        {
            var aEmpty = a == null || a.Length == 0;
            var bEmpty = b == null || b.Length == 0;
            if (aEmpty || bEmpty)
                return aEmpty == bEmpty;
            return a.SequenceEqual(b);
        }

        public override bool Equals(object obj)
        {
            return obj is Access other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before each XOR mixes the members, and unchecked lets the
                // product wrap around instead of throwing.
                var hash = (int)AccessLevel;
                hash = (hash * 397) ^ ValidThrough.GetHashCode();
                hash = (hash * 397) ^ (int)Inheritance;
                hash = (hash * 397) ^ (int)Type;
                // Null and empty arrays both leave the hash unchanged, which keeps it consistent
                // with Equals treating them as equal.
                if (TypeIds != null)
                {
                    foreach (var typeId in TypeIds)
                        hash = (hash * 397) ^ typeId;
                }
                return hash;
            }
        }

        public static bool operator ==(Access left, Access right) => left.Equals(right);

        public static bool operator !=(Access left, Access right) => !left.Equals(right);

        public override string ToString()
        {
            var types = TypeIds == null || TypeIds.Length == 0 ? string.Empty : $" types [{string.Join(",", TypeIds)}]";
            // The "O" format writes the round-trip date with full precision, and the types part
            // appears only when a type list is set.
            return $"{Type} {AccessLevel} {Inheritance} till {ValidThrough:O}{types}";
        }
    }
}
