/*
 * A protobuf-serialisable changeset: an Id, an Identity Guid and the set of object ids it changed,
 * with value equality over all three. Through IProvideDto it also serves as its own DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DChangeset : INChangeset, IProvideDto<DChangeset>
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        /// <summary>
        /// A HashSet drops duplicate ids passed to the constructors; the interface exposes it as an
        /// ICollection.
        /// </summary>
        [ProtoMember(2)]
        public HashSet<Guid> Changed { get; private set; }

        ICollection<Guid> INChangeset.Changed
        {
            get { return Changed; }
        }

        [ProtoMember(3)]
        public Guid Identity { get; set; }

        public DChangeset()
        {
            // Parameterless construction, as used by deserialisation, starts with an empty set
            // instead of null.
            Changed = new HashSet<Guid>();
        }

        public DChangeset(long id, Guid identity, IEnumerable<Guid> changed)
        {
            Id = id;
            Identity = identity;
            Changed = new HashSet<Guid>(changed);
        }

        /// <summary>
        /// The cast sends the call to the IEnumerable overload; without it the array would bind
        /// back to this same constructor.
        /// </summary>
        public DChangeset(long id, Guid identity, params Guid[] changed) : this(id, identity, (IEnumerable<Guid>)changed)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DChangeset)obj);
        }

        protected bool Equals(DChangeset other)
        {
            // Changed is compared in its enumeration order with SequenceEqual.
            return Id == other.Id && Changed.SequenceEqual(other.Changed) && Identity.Equals(other.Identity);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing. Each
            // changed id, and then Identity, is mixed into the Id hash.
            unchecked
            {
                var hashCode = Id.GetHashCode();
                foreach (var guidHash in Changed)
                    hashCode = (hashCode * 397) ^ guidHash.GetHashCode();

                hashCode = (hashCode * 397) ^ Identity.GetHashCode();
                return hashCode;
            }
        }

        DChangeset IProvideDto<DChangeset>.Dto { get { return this; } }
    }
}
