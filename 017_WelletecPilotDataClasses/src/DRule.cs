/*
 * Protobuf-serializable rule that ties an Id to a change type and a file extension. Equality and
 * hashing rest on Id alone, so two rules with the same Id and different extensions compare equal.
 */
using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [DebuggerDisplay("{" + nameof(Id) + "}")]
    public class DRule : INRule, IProvideDto<DRule>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public ChangeType ChangeType { get; set; }

        [ProtoMember(3)]
        public string FileExtension { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DRule IProvideDto<DRule>.Dto => this;

        public override int GetHashCode()
        {
            unchecked
            {
                return Id.GetHashCode();
            }
        }

        public bool Equals(DRule other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Unlike a GetType comparison, this pattern also lets a subclass instance with the
            // same Id compare equal.
            return obj is DRule other && Equals(other);
        }
    }
}
