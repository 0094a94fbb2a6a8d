/*
 * Signs an XPS document for a set of position ids with an X509 certificate. It works either
 * synchronously by document id or asynchronously on an IDataObject, where an IObjectModifier is
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK
{
    public interface IXpsDigitalSigner
    {
        void SignDocumentWithCertificate(Guid documentId, IEnumerable<int> positionIds, X509Certificate2 certificate);
        Task SignDocumentWithCertificateAsync(IDataObject document, IEnumerable<int> positionIds, X509Certificate2 certificate, IObjectModifier modifier);
    }
}
