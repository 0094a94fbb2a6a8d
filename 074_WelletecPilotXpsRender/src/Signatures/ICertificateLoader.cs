/*
 * Contract for choosing a signing certificate and checking whether any exists.
 */
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ICertificateLoader
    {
        X509Certificate2 SelectCertificate();

        bool IsAnyCertificateAvaliable();
    }
}
