/*
 * Result of a signature check: separate flags for the signature and for the certificate, the key
 * OID, the CAdES type, the signer's details, the signing date as text and an error message.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Signature
{
    public interface ISignatureVerificationResult
    {
        string PublicKeyOid { get; }
        CadesType CadesType { get; }
        bool IsSignatureValid { get; }
        bool IsCertificateValid { get; }
        string ErrorMessage { get; }
        string SignerName { get; }
        string SignerRole { get; }
        string SignDate { get; }
    }
}
