/*
 * Finds the certificates the current user can sign with: those in the personal store that are
 * valid now, marked for digital signature, and hold a private key. SelectCertificate throws when
 * none fit, returns a lone match directly, and otherwise asks the user to pick one in a dialog.
 */
using Welletec.Pilot.XpsRender.Properties;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class CertificateLoader : ICertificateLoader
    {
        public bool IsAnyCertificateAvaliable()
        {
            // Rereads and refilters the store on every call, so the answer reflects current
            // contents.
            return GetCertificatesCollection().Count > 0;
        }

        public X509Certificate2 SelectCertificate()
        {
            var certificateCollection = GetCertificatesCollection();

            if (certificateCollection.Count == 0)
            {
                throw new CertificateNotFoundException(Resources.NoSigningCertificateAvaliable, VisualElements.Properties.Resources.SigningExceptionContext);
            }
            else if (certificateCollection.Count == 1)
            {
                return certificateCollection[0];
            }

            certificateCollection = X509Certificate2UI.SelectFromCollection(
                certificateCollection,
                Resources.ChoosingCertificate,
                Resources.NeedChooseCertificate,
                X509SelectionFlag.SingleSelection);

            // Closing the dialog without a choice yields an empty collection, so callers must
            // handle null.
            return (certificateCollection.Count == 0) ? null : certificateCollection[0];
        }

        private static X509Certificate2Collection GetCertificatesCollection()
        {
            X509Store my = new X509Store(StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open fail instead of creating a missing store.
            my.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection collection = my.Certificates;
            my.Close();
            // Passing true also drops certificates that fail chain validation, not only expired
            // ones.
            collection = collection.Find(
                X509FindType.FindByTimeValid,
                DateTime.Now,
                true);
            collection = collection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
            var fitCertificates = new X509Certificate2Collection();
            foreach (var cert in collection.Cast<X509Certificate2>().Where(cer => cer.HasPrivateKey))
            {
                fitCertificates.Add(cert);
            }

            collection = fitCertificates;

            return collection;
        }
    }
}
