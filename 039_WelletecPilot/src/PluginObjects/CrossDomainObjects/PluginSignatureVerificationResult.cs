/*
 * Reports one signature check: key OID, CAdES type, signature and certificate validity, an error
 * message, and the signer's name, role and date, with the date kept as a string.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Signature;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginSignatureVerificationResult : ISignatureVerificationResult
    {
        public string PublicKeyOid { get; set; }

        public CadesType CadesType { get; set; }

        public bool IsSignatureValid { get; set; }

        public bool IsCertificateValid { get; set; }

        public string ErrorMessage { get; set; }

        public string SignerName { get; set; }

        public string SignerRole { get; set; }

        public string SignDate { get; set; }
    }
}
