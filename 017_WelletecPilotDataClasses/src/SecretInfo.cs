using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Secrecy of an object. An object is secret when SecretParentId names the object at the top
    /// of its secret subtree (itself, for the top one); Public has Guid.Empty there. Children
    /// inside a secret subtree carry a copy of the top object's SecretInfo.
    /// </summary>
    [ProtoContract]
    public struct SecretInfo : IEquatable<SecretInfo>
    {
        /// <summary>
        /// Not secret.
        /// </summary>
        public static readonly SecretInfo Public = new SecretInfo();

        /// <param name="parentId">Top object of the secret subtree.</param>
        /// <param name="level">Position that made the subtree secret; 0 when the system did.</param>
        /// <param name="modifyDate">When the secrecy was set.</param>
        public SecretInfo(Guid parentId, int level, DateTime modifyDate)
        {
            SecretParentId = parentId;
            SecretChangedBy = level;
            SecretChangedTimestamp = modifyDate;
        }

        [ProtoMember(1)]
        public Guid SecretParentId { get; private set; }

        [ProtoMember(2)]
        public int SecretChangedBy { get; private set; }

        [ProtoMember(3)]
        public DateTime SecretChangedTimestamp { get; private set; }

        public bool IsSecret => SecretParentId != Guid.Empty;

        /// <summary>
        /// True when the object with this id is the top of its own secret subtree.
        /// </summary>
        public bool IsTopSecret(Guid objectId)
        {
            return IsSecret && SecretParentId == objectId;
        }

        public bool Equals(SecretInfo other)
        {
            return SecretParentId == other.SecretParentId &&
                   SecretChangedBy == other.SecretChangedBy &&
                   SecretChangedTimestamp == other.SecretChangedTimestamp;
        }

        public override bool Equals(object obj)
        {
            return obj is SecretInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = SecretParentId.GetHashCode();
                hash = (hash * 397) ^ SecretChangedBy;
                hash = (hash * 397) ^ SecretChangedTimestamp.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(SecretInfo left, SecretInfo right) => left.Equals(right);

        public static bool operator !=(SecretInfo left, SecretInfo right) => !left.Equals(right);

        public override string ToString()
        {
            return IsSecret ? $"Secret under {SecretParentId} by {SecretChangedBy} at {SecretChangedTimestamp:O}" : "Public";
        }
    }
}
