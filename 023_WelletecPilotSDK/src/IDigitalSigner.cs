/*
 * Signing contract: gets certificates, signs document files against signature requests either
 * synchronously or async, and reads imported or stored signatures back as verification results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Welletec.Pilot.SDK.Signature;

namespace Welletec.Pilot.SDK
{
    public interface IDigitalSigner
    {
        ICertificate GetAutomationCertificate();
        ICertificate GetCertificate();
        void Sign(Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests);
        /// <summary>
        /// Takes an IObjectModifier and one request, whereas Sign takes many requests and no
        /// modifier.
        /// </summary>
        Task SignAsync(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, ISignatureRequest signatureRequest);
        /// <summary>
        /// Signs a bare stream with no document and returns an ISigningResult.
        /// </summary>
        Task<ISigningResult> SignAsync(Stream stream, ICertificate cert);
        void SignByAutomation(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests);
        Task<ISignatureVerificationResult> ReadImportedSignatureAsync(Stream file, byte[] sigBase64);
        /// <summary>
        /// Needs the document and the IFilesSnapshot to read the signature for the given request.
        /// </summary>
        Task<ISignatureVerificationResult> ReadSignatureAsync(IDataObject document, Stream stream, IFilesSnapshot snapshot, ISignatureRequest signatureRequest);
    }
}
