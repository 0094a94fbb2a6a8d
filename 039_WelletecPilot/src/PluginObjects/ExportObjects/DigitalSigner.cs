/*
 * Forwards certificate lookup, signing and signature reading to an inner IDigitalSigner. Unlike
 * the MarshalByRefObject wrappers in this folder it is a plain class, yet TypeResolver still finds
 * it through its [Export] and builds it with the inner signer from IExportsContainer.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Threading.Tasks;
    using SDK;
    using SDK.Signature;

    [Export(typeof(IDigitalSigner))]
    class DigitalSigner : IDigitalSigner
    {
        private readonly IDigitalSigner _signer;

        public DigitalSigner(IDigitalSigner signer)
        {
            // Null is rejected at construction.
            _signer = signer ?? throw new ArgumentNullException(nameof(signer));
        }

        public ICertificate GetAutomationCertificate()
        {
            return _signer.GetAutomationCertificate();
        }

        public ICertificate GetCertificate()
        {
            return _signer.GetCertificate();
        }

        /// <summary>
        /// The stream, file and requests go to the inner signer as given; the wrapper neither
        /// rewinds nor closes the stream.
        /// </summary>
        public void Sign(Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests)
        {
            _signer.Sign(documentId, file, stream, cert, signatureRequests);
        }

        public Task SignAsync(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, ISignatureRequest signatureRequest)
        {
            // Returns the inner task unawaited, so failures surface only when the caller awaits
            // it.
            return _signer.SignAsync(modifier, documentId, file, stream, cert, signatureRequest);
        }

        /// <summary>
        /// Overload that signs a bare stream, without a document, file or modifier.
        /// </summary>
        public Task<ISigningResult> SignAsync(Stream stream, ICertificate cert)
        {
            return _signer.SignAsync(stream, cert);
        }

        public void SignByAutomation(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests)
        {
            _signer.SignByAutomation(modifier, documentId, file, stream, cert, signatureRequests);
        }

        /// <summary>
        /// sigBase64 is passed on as the received bytes; no decoding happens here.
        /// </summary>
        public Task<ISignatureVerificationResult> ReadImportedSignatureAsync(Stream file, byte[] sigBase64)
        {
            return _signer.ReadImportedSignatureAsync(file, sigBase64);
        }

        public Task<ISignatureVerificationResult> ReadSignatureAsync(IDataObject document, Stream stream, IFilesSnapshot snapshot, ISignatureRequest signatureRequest)
        {
            return _signer.ReadSignatureAsync(document, stream, snapshot, signatureRequest);
        }
    }
}
