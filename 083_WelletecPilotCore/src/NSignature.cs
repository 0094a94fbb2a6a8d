/*
 * Copies a signature's eight values into read-only properties and can rebuild a DSignature from
 * them.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable signature entry; Clone gives an editable DSignature.
    /// </summary>
    public class NSignature : INSignature
    {
        /// <summary>
        /// The source is not kept, so later changes to it are not seen here.
        /// </summary>
        public NSignature(DSignature source)
        {
            Id = source.Id;
            ObjectId = source.ObjectId;
            DatabaseId = source.DatabaseId;
            PositionId = source.PositionId;
            Role = source.Role;
            Sign = source.Sign;
            RequestedSigner = source.RequestedSigner;
            IsAdditional = source.IsAdditional;
        }

        public Guid Id { get; }
        public Guid ObjectId { get; }
        public Guid DatabaseId { get; }
        public int PositionId { get; }
        public string Role { get; }
        public string Sign { get; }
        public string RequestedSigner { get; }
        public bool IsAdditional { get; }

        /// <summary>
        /// Clone copies back exactly the eight values taken in the constructor, so a round trip
        /// keeps all of them. Each call gives a new DSignature.
        /// </summary>
        public DSignature Clone()
        {
            return new DSignature
            {
                Id = Id,
                ObjectId = ObjectId,
                DatabaseId = DatabaseId,
                PositionId = PositionId,
                Role = Role,
                Sign = Sign,
                RequestedSigner = RequestedSigner,
                IsAdditional = IsAdditional
            };
        }
    }
}
