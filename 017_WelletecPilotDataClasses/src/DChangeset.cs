/*
 * Protobuf-serializable record of one changeset: a numeric Id, an Identity Guid and the set of
 * Guids it touched. It is exposed through INChangeset and returned as its own DTO. Equality and
 * hashing cover all three fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using HashSet = System.Collections.Generic.HashSet<System.Guid>;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DChangeset : INChangeset, IProvideDto<DChangeset>
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public HashSet Changed { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICollection<Guid> INChangeset.Changed => Changed;

        [ProtoMember(3)]
        public Guid Identity { get; set; }

        public DChangeset()
        {
            // Changed has no setter, so deserialization adds items into the set that already
            // exists here; without it the set would be null.
            Changed = new HashSet();
        }

        public DChangeset(long id, Guid identity, IEnumerable<Guid> changed)
        {
            Id = id;
            Identity = identity;
            // Copying into a new set drops duplicate Guids, so passing the same Guid twice leaves
            // one entry.
            Changed = new HashSet(changed);
        }

        public DChangeset(long id, Guid identity, params Guid[] changed)
        {
            Id = id;
            Identity = identity;
            Changed = new HashSet(changed);
        }

        /// <summary>
        /// Id is left at 0 here.
        /// </summary>
        public DChangeset(Guid identity, IEnumerable<Guid> changed)
        {
            Identity = identity;
            Changed = new HashSet(changed);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DChangeset)obj);
        }

        protected bool Equals(DChangeset other)
        {
            // SequenceEqual compares the two sets in their enumeration order, not as unordered
            // sets.
            return Id == other.Id && Changed.SequenceEqual(other.Changed) && Identity.Equals(other.Identity);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id.GetHashCode();
                foreach (var ch in Changed)
                {
                    // The running hash is multiplied by 397 and XORed with each Guid's hash,
                    // wrapping on overflow inside unchecked.
                    hashCode = (hashCode * 397) ^ ch.GetHashCode();
                }
                hashCode = (hashCode * 397) ^ Identity.GetHashCode();
                return hashCode;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChangeset IProvideDto<DChangeset>.Dto => this;
    }
}
