/*
 * Returns crypto providers found either by OID string or from signature bytes, for each of the
 * three ICryptoProvider interfaces. It also returns the automation signer and the regular and
 * automation certificates.
 */
using Welletec.Pilot.SDK;
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ICryptoProviderManager
    {
        ICryptoProvider GetCryptoProvider(string oid);
        ICryptoProvider GetCryptoProvider(byte[] sigBase64);
        IAutomationSigner GetAutomationSigner(string oid);
        ICryptoProvider2 GetCryptoProvider2(string oid);
        ICryptoProvider2 GetCryptoProvider2(byte[] sigBase64);
        ICryptoProvider3 GetCryptoProvider3(string oid);
        ICertificate GetCertificate();
        ICertificate GetAutomationCertificate();
    }
}
