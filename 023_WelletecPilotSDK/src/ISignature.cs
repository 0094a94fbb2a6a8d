/*
 * Describes one signature record by Guid id, database id and int position id. Role, sign and
 * requested signer are kept as strings.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ISignature
    {
        Guid Id { get; }
        Guid DatabaseId { get; }
        int PositionId { get; }
        string Role { get; }
        string Sign { get; }
        string RequestedSigner { get; }
    }
}
