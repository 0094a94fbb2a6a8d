/*
 * A read-only view of a signature entry (its ids, position, role, sign text, requested signer and
 * whether it is additional), clonable to DSignature.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INSignature : IClonableTo<DSignature>
    {
        Guid Id { get; }
        Guid DatabaseId { get; }
        int PositionId { get; }
        string Role { get; }
        string Sign { get; }
        string RequestedSigner { get; }
        bool IsAdditional { get; }
    }
}
