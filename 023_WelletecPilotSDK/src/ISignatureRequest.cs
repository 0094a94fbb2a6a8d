/*
 * Extends ISignature but redeclares its members with the same types, which under C# rules hides
 * the inherited ones. On top of those, it adds the list of signs, the key OID, the CAdES type, two
 * flags and the object id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ISignatureRequest : ISignature
    {
        Guid Id { get; }
        Guid DatabaseId { get; }
        int PositionId { get; }
        string Role { get; }
        string Sign { get; }
        IReadOnlyList<string> Signs { get; }
        string PublicKeyOid { get; }
        CadesType LastSignCadesType { get; }
        bool IsAdvancementRequired { get; }
        string RequestedSigner { get; }
        bool IsAdditional { get; }
        Guid ObjectId { get; }
    }
}
