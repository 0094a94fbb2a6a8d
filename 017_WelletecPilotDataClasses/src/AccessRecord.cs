using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One entry of an object's access list: the org unit (position or department) it is granted
    /// to, the position that created it (0 for the system), and the object it was inherited from
    /// (the object itself for its own records).
    /// </summary>
    [ProtoContract]
    public struct AccessRecord : IEquatable<AccessRecord>
    {
        public AccessRecord(int orgUnitId, int recordOwnerPosition, Guid inheritanceSource, Access access)
        {
            OrgUnitId = orgUnitId;
            RecordOwnerPosition = recordOwnerPosition;
            InheritanceSource = inheritanceSource;
            Access = access;
        }

        [ProtoMember(1)]
        public int OrgUnitId { get; set; }

        [ProtoMember(2)]
        public int RecordOwnerPosition { get; set; }

        [ProtoMember(3)]
        public Guid InheritanceSource { get; set; }

        [ProtoMember(4)]
        public Access Access { get; set; }

        /// <summary>
        /// True when the record came down from an ancestor rather than being set on the object
        /// with this id. A record without a source counts as the object's own.
        /// </summary>
        public bool IsInherited(Guid objectId)
        {
            return InheritanceSource != Guid.Empty && InheritanceSource != objectId;
        }

        public bool Equals(AccessRecord other)
        {
            return OrgUnitId == other.OrgUnitId && RecordOwnerPosition == other.RecordOwnerPosition &&
                   InheritanceSource == other.InheritanceSource && Access.Equals(other.Access);
        }

        public override bool Equals(object obj)
        {
            return obj is AccessRecord other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = OrgUnitId;
                hash = (hash * 397) ^ RecordOwnerPosition;
                hash = (hash * 397) ^ InheritanceSource.GetHashCode();
                hash = (hash * 397) ^ Access.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(AccessRecord left, AccessRecord right) => left.Equals(right);

        public static bool operator !=(AccessRecord left, AccessRecord right) => !left.Equals(right);

        public override string ToString()
        {
            return $"{OrgUnitId} by {RecordOwnerPosition} from {InheritanceSource}: {Access}";
        }
    }
}
