/*
 * Holds a file body's id, size, three timestamps and Md5 as a protobuf contract. It gives value
 * equality over those fields, so two instances that describe the same body compare equal.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DFileBody
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public long Size { get; set; }

        [ProtoMember(3)]
        [Obsolete]
        public string Md5Old { get; set; }

        [ProtoMember(4)]
        public DateTime Modified { get; set; }

        [ProtoMember(5)]
        public DateTime Created { get; set; }

        [ProtoMember(6)]
        public DateTime Accessed { get; set; }

        [ProtoMember(8)]
        public Md5 Md5 { get; set; }

        /// <summary>
        /// Compares Id, Size, Md5 and the Modified, Created and Accessed times. The obsolete Md5Old
        /// takes no part, so two bodies that differ only there are equal.
        /// </summary>
        protected bool Equals(DFileBody other)
        {
            return Id.Equals(other.Id) && Size == other.Size && Equals(Md5, other.Md5) && Modified.Equals(other.Modified) && Created.Equals(other.Created) && Accessed.Equals(other.Accessed);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type test keeps an instance of a subclass from ever equalling a DFileBody.
            if (obj.GetType() != GetType()) return false;
            return Equals((DFileBody) obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and XORs in the next field. Unchecked
            // lets the multiplication wrap instead of throwing on overflow.
            unchecked
            {
                var hashCode = Id.GetHashCode();
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                hashCode = (hashCode * 397) ^ Md5.GetHashCode();
                hashCode = (hashCode * 397) ^ Modified.GetHashCode();
                hashCode = (hashCode * 397) ^ Created.GetHashCode();
                hashCode = (hashCode * 397) ^ Accessed.GetHashCode();
                return hashCode;
            }
        }
    }
}
