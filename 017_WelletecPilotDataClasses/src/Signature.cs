/*
 * Models one signature request on an object: who should sign, in which role and position, and the
 * signatures collected so far, plus key OID, CAdES type and an advancement flag. The request is
 * serialized with protobuf, compared by value and copied by Clone. The extension methods append
 * signatures and return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSignatureRequest : INSignatureRequest, INSignature, IClonableTo<DSignatureRequest>
    {
        public DSignatureRequest()
        {
            // Signs is get-only, so this list lives as long as the object. PublicKeyOid starts
            // empty rather than null.
            Signs = new List<string>();
            PublicKeyOid = string.Empty;
        }

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2), Obsolete]
        public Guid DatabaseId { get; set; }

        [ProtoMember(3)]
        public int PositionId { get; set; }

        [ProtoMember(4)]
        public string Role { get; set; }

        [ProtoMember(5)]
        public List<string> Signs { get; }

        [Obsolete("Use the Signs property instead")]
        public string Sign
        {
            // The legacy single value is the newest entry, or null when nothing has been signed.
            get => Signs.LastOrDefault();
            set
            {
                // Setting is allowed only while Signs is empty. The first set adds one entry, and
                // any further set throws NotSupportedException.
                if (Signs.Any())
                    throw new NotSupportedException();

                Signs.Add(value);
            }
        }

        [ProtoMember(6)]
        public string RequestedSigner { get; set; }

        [ProtoMember(7)]
        public bool IsAdditional { get; set; }

        [ProtoMember(8)]
        public Guid ObjectId { get; set; }

        [ProtoMember(9)]
        public string PublicKeyOid { get; set; }

        [ProtoMember(10)]
        public CadesType LastSignCadesType { get; set; }

        [ProtoMember(11)]
        public bool IsAdvancementRequired { get; set; }

        public bool IsSigned()
        {
            // Signed means at least one signature exists and no advancement is pending. Example:
            // with one entry in Signs and IsAdvancementRequired true, this returns false.
            return Signs.Any() && !IsAdvancementRequired;
        }

        IReadOnlyList<string> INSignatureRequest.Signs => Signs;

        protected bool Equals(DSignatureRequest other)
        {
            // DatabaseId is left out of equality and hashing, though Clone copies it. Signs is
            // compared in order.
            return Id.Equals(other.Id) 
                && PositionId == other.PositionId 
                && string.Equals(RequestedSigner, other.RequestedSigner) 
                && string.Equals(Role, other.Role) 
                && Signs.SequenceEqual(other.Signs) 
                && IsAdditional == other.IsAdditional 
                && (ObjectId.Equals(other.ObjectId)
                && string.Equals(PublicKeyOid, other.PublicKeyOid)
                && LastSignCadesType.Equals(other.LastSignCadesType)) 
                && IsAdvancementRequired == other.IsAdvancementRequired;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;

            return Equals((DSignatureRequest)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same members Equals compares, multiplying by 397 at each step inside
                // unchecked so that overflow wraps around.
                int hash = Id.GetHashCode();
                hash = (hash * 397) ^ PositionId;
                hash = (hash * 397) ^ ObjectId.GetHashCode();
                hash = (hash * 397) ^ (RequestedSigner != null ? RequestedSigner.GetHashCode() : 0);
                hash = (hash * 397) ^ (Role != null ? Role.GetHashCode() : 0);

                foreach (var sign in Signs)
                {
                    hash = (hash * 397) ^ (sign.GetHashCode());    
                }
                
                hash = (hash * 397) ^ IsAdditional.GetHashCode();
                hash = (hash * 397) ^ (PublicKeyOid != null ? PublicKeyOid.GetHashCode() : 0);
                hash = (hash * 397) ^ LastSignCadesType.GetHashCode();
                hash = (hash * 397) ^ IsAdvancementRequired.GetHashCode();

                return hash;
            }
        }

        public DSignatureRequest Clone()
        {
            var clone = new DSignatureRequest
            {
                Id = Id,
                DatabaseId = DatabaseId,
                PositionId = PositionId,
                Role = Role,
                RequestedSigner = RequestedSigner,
                IsAdditional = IsAdditional,
                ObjectId = ObjectId,
                PublicKeyOid = PublicKeyOid,
                LastSignCadesType = LastSignCadesType,
                IsAdvancementRequired = IsAdvancementRequired,
            };
            // Signs has no setter, so the signatures are added after the initializer. The clone
            // gets its own list holding the same strings.
            clone.Signs.AddRange(Signs);
            return clone;
        }
    }

    public static class DSignatureRequestExtensions
    {
        /// <summary>
        /// Mutates and returns the given request rather than a copy, so calls can be chained onto a
        /// constructor.
        /// </summary>
        public static DSignatureRequest WithSigns(this DSignatureRequest request, IEnumerable<string> signs)
        {
            request.Signs.AddRange(signs);
            return request;
        }

        /// <summary>
        /// Appends one signature, and it becomes the value the obsolete Sign getter returns.
        /// </summary>
        public static DSignatureRequest WithSign(this DSignatureRequest request, string sign)
        {
            request.Signs.Add(sign);
            return request;
        }
    }
}
