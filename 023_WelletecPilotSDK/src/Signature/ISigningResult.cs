/*
 * Settable result of signing: the signature in Base64, the key OID, the CAdES type and whether
 * advancement is required.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Signature
{
    public interface ISigningResult
    {
        string SignatureBase64 { get; set; }
        string PublicKeyOid { get; set; }
        CadesType CadesType { get; set; }
        bool IsAdvancementRequired { get; set; }
    }
}
