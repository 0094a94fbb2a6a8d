using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// The crypto providers the loaded extensions export. The SDK's provider interfaces give a
    /// provider no way to name its algorithm, so every OID and every signature goes to the first
    /// loaded provider of the asked kind; null when none is loaded. The certificate is the user's,
    /// picked from the personal store as the client's agreement tasks pick it.
    /// </summary>
    public class CryptoProviderManager : ICryptoProviderManager
    {
        private readonly IExtensionsService _extensionsService;
        private readonly IContextThreadDispatcher _dispatcher;

        public CryptoProviderManager(IExtensionsService extensionsService, IContextThreadDispatcher dispatcher)
        {
            _extensionsService = extensionsService;
            _dispatcher = dispatcher;
        }

        public ICryptoProvider GetCryptoProvider(string oid)
        {
            return _extensionsService.GetService<ICryptoProvider>().FirstOrDefault();
        }

        public ICryptoProvider GetCryptoProvider(byte[] sigBase64)
        {
            return _extensionsService.GetService<ICryptoProvider>().FirstOrDefault();
        }

        public IAutomationSigner GetAutomationSigner(string oid)
        {
            return _extensionsService.GetService<IAutomationSigner>().FirstOrDefault();
        }

        public ICryptoProvider2 GetCryptoProvider2(string oid)
        {
            return _extensionsService.GetService<ICryptoProvider2>().FirstOrDefault();
        }

        public ICryptoProvider2 GetCryptoProvider2(byte[] sigBase64)
        {
            return _extensionsService.GetService<ICryptoProvider2>().FirstOrDefault();
        }

        public ICryptoProvider3 GetCryptoProvider3(string oid)
        {
            return _extensionsService.GetService<ICryptoProvider3>().FirstOrDefault();
        }

        public ICertificate GetCertificate()
        {
            // The choice may open the store's selection dialog, which runs on the UI thread.
            X509Certificate2 certificate = null;
            _dispatcher.Invoke(() => certificate = new CertificateLoader().SelectCertificate());
            return certificate == null ? null : new Certificate(certificate);
        }

        public ICertificate GetAutomationCertificate()
        {
            return GetCertificate();
        }

        private class Certificate : ICertificate
        {
            public Certificate(X509Certificate2 certificate)
            {
                Issuer = certificate.Issuer;
                Subject = certificate.Subject;
                PublicKeyOid = certificate.PublicKey.Oid.Value;
                ValidFromDate = certificate.NotBefore;
                ValidToDate = certificate.NotAfter;
            }

            public string Issuer { get; }
            public string Subject { get; }
            public string PublicKeyOid { get; }
            public DateTime ValidFromDate { get; }
            public DateTime ValidToDate { get; }
        }
    }
}
