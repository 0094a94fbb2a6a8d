/*
 * Copies one signature entry: its ids, position, role, signature text and requested signer.
 */
using System;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgSignature : ISignature
    {
        public PlgSignature(ISignature signature)
        {
            // Null input yields empty Guids, PositionId 0 and null strings.
            if (signature == null)
                return;

            Id = signature.Id;
            DatabaseId = signature.DatabaseId;
            PositionId = signature.PositionId;
            Role = signature.Role;
            Sign = signature.Sign;
            RequestedSigner = signature.RequestedSigner;
        }

        public Guid Id { get; }
        public Guid DatabaseId { get; }
        public int PositionId { get; }
        public string Role { get; }
        public string Sign { get; }
        public string RequestedSigner { get; }
    }
}
