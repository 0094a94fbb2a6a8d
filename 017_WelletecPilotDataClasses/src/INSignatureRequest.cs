/*
 * Signature request extending INSignature with collected signs, an IsSigned check, key OID, last
 * CAdES level and advancement flag.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INSignatureRequest : INSignature, IClonableTo<DSignatureRequest>
    {
        IReadOnlyList<string> Signs { get; }
        bool IsSigned();
        string PublicKeyOid { get; }
        CadesType LastSignCadesType { get; }
        bool IsAdvancementRequired { get; }
    }
}
