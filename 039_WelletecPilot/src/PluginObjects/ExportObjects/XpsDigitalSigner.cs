/*
 * Publishes an IXpsDigitalSigner through MEF export and forwards both signing calls unchanged to
 * the signer given to the constructor. Deriving from MarshalByRefObject lets callers in another
 * application domain reach it by reference instead of by copy.
 */
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    [Export(typeof(IXpsDigitalSigner))]
    class XpsDigitalSigner : MarshalByRefObject, IXpsDigitalSigner
    {
        private readonly IXpsDigitalSigner _signer;

        public XpsDigitalSigner(IXpsDigitalSigner signer)
        {
            // Rejecting null here means neither forwarding method needs its own null check.
            _signer = signer ?? throw new ArgumentNullException("signer");
        }

        public void SignDocumentWithCertificate(Guid documentId, IEnumerable<int> positionIds, X509Certificate2 certificate)
        {
            _signer.SignDocumentWithCertificate(documentId, positionIds, certificate);
        }

        public Task SignDocumentWithCertificateAsync(IDataObject document, IEnumerable<int> positionIds, X509Certificate2 certificate, IObjectModifier modifier)
        {
            // Returns the wrapped signer's task itself, so its completion and faults reach the
            // caller unchanged.
            return _signer.SignDocumentWithCertificateAsync(document, positionIds, certificate, modifier);
        }
    }
}
