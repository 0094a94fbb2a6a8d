/*
 * Carries, in protobuf form, the current and previous user name and display name of an admin, and
 * gives it value equality. Two instances are equal when all four strings match, and the hash
 * combines the same four strings so equal instances hash alike.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DAdminChangedAdditional
    {
        [ProtoMember(1)] public string UserName { get; set; }
        [ProtoMember(2)] public string DisplayName { get; set; }
        [ProtoMember(3)] public string OldUserName { get; set; }
        [ProtoMember(4)] public string OldDisplayName { get; set; }

        public override bool Equals(object obj)
        {
            // The as cast also accepts subclasses and yields null for any other type, which
            // returns false.
            var item = obj as DAdminChangedAdditional;
            if (item == null)
                return false;
            if (ReferenceEquals(this, item))
                return true;
            return Equals(item);
        }

        protected bool Equals(DAdminChangedAdditional other)
        {
            return UserName == other.UserName && DisplayName == other.DisplayName && OldUserName == other.OldUserName && OldDisplayName == other.OldDisplayName;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null string counts as 0, and the unchecked block lets the multiply by 397 wrap
                // on overflow instead of throwing.
                var hashCode = UserName != null ? UserName.GetHashCode() : 0;
                hashCode = (hashCode*397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (OldUserName != null ? OldUserName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (OldDisplayName != null ? OldDisplayName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
