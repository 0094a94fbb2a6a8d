using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Older signature entry of a file: one requested signature with at most one sign. Kept so
    /// update scripts can read and convert files written in that format; new code uses
    /// DSignatureRequest.
    /// </summary>
#pragma warning disable 618
    [ProtoContract]
    public class DSignature : INSignature
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(3)]
        public int PositionId { get; set; }

        [ProtoMember(4)]
        public string Role { get; set; }

        /// <summary>
        /// Signature in form 'person@position (hex-form-of-cert-thumbprint)', or null when not
        /// signed yet.
        /// </summary>
        [ProtoMember(5)]
        public string Sign { get; set; }

        [ProtoMember(6)]
        public string RequestedSigner { get; set; }

        [ProtoMember(7)]
        public bool IsAdditional { get; set; }

        [ProtoMember(8)]
        public Guid ObjectId { get; set; }
    }
#pragma warning restore 618
}
