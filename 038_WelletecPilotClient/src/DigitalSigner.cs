/*
 * Routes signing and signature reading to a crypto provider obtained from the injected
 * ICryptoProviderManager. Each method picks its provider by the certificate's or request's public
 * key OID, or by the signature bytes for imported signatures, and throws PilotException when the
 * manager returns none. The two read methods turn the provider's listener callback into a Task
 * through a TaskCompletionSource, and the callback maps the provider's result into a
 * PluginSignatureVerificationResult. The last SignAsync hands the provider an empty
 * SignatureResult to fill and returns it once the provider's task ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Signature;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public class DigitalSigner : IDigitalSigner
    {
        /// <summary>
        /// The only state; every call asks the manager for a provider again, so nothing is cached
        /// between calls.
        /// </summary>
        private readonly ICryptoProviderManager _manager;

        public DigitalSigner(ICryptoProviderManager manager)
        {
            _manager = manager;
        }
        

        public ICertificate GetCertificate()
        {
            return _manager.GetCertificate();
        }

        public ICertificate GetAutomationCertificate()
        {
            return _manager.GetAutomationCertificate();
        }

        public void Sign(Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests)
        {
            // The manager has several lookups (GetCryptoProvider, GetCryptoProvider2,
            // GetCryptoProvider3, GetAutomationSigner), and each method here uses its own, so a
            // provider found by one may be missing from another.
            var provider = _manager.GetCryptoProvider(cert.PublicKeyOid);
            // A null provider means none is registered for this OID, and the call fails before the
            // file or stream is touched.
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.СryptoProviderExtensionNotFound);
            }
            provider.Sign(documentId, file, stream, cert, signatureRequests);
        }

        /// <summary>
        /// Not async, so a missing provider throws at call time rather than giving a faulted task;
        /// otherwise the provider's own task is returned unchanged.
        /// </summary>
        public Task SignAsync(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, ISignatureRequest signatureRequest)
        {
            var provider = _manager.GetCryptoProvider2(cert.PublicKeyOid);
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.СryptoProviderExtensionNotFound);
            }
            return provider.SignAsync(modifier, documentId, file, stream, cert, signatureRequest);
        }

        public void SignByAutomation(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests)
        {
            // Looked up among automation signers, and its failure uses a different message
            // resource than the other methods.
            var provider = _manager.GetAutomationSigner(cert.PublicKeyOid);
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.AutomationSignerUnavailableTitle);
            }
            provider.Sign(modifier, documentId, file, stream, cert, signatureRequests);
        }

        public Task<ISignatureVerificationResult> ReadImportedSignatureAsync(Stream file, byte[] sigBase64)
        {
            // Here the provider is chosen from the signature bytes themselves, since no request or
            // certificate OID is available.
            var provider = _manager.GetCryptoProvider2(sigBase64);
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.СryptoProviderExtensionNotFound);
            }
            // Completes when the listener's action runs, which may happen during
            // ReadImportedSignature or later; if the provider neither calls back nor throws, the
            // returned task stays pending.
            var readSignatureCompletion = new TaskCompletionSource<ISignatureVerificationResult>();
            var listener = new ImportedSignatureListener(processedSignature => OnImportedSignatureReadAction(readSignatureCompletion, processedSignature));
            try
            {
                provider.ReadImportedSignature(file, sigBase64, listener);
            }
            catch (Exception ex)
            {
                // Synchronous provider failures become a faulted task; TrySetException is a no-op
                // if the callback already set a result.
                readSignatureCompletion.TrySetException(ex);
            }

            return readSignatureCompletion.Task;
        }

        public Task<ISignatureVerificationResult> ReadSignatureAsync(IDataObject document, Stream stream, IFilesSnapshot snapshot, ISignatureRequest signatureRequest)
        {
            var provider = _manager.GetCryptoProvider2(signatureRequest.PublicKeyOid);
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.СryptoProviderExtensionNotFound);
            }
            var readSignatureCompletion = new TaskCompletionSource<ISignatureVerificationResult>();
            // OID and CadesType are captured from the request, because this result takes them from
            // the request, not from the processed signature.
            var listener = new ReadSignatureListener(processedSignature => OnSignatureReadAction(readSignatureCompletion, signatureRequest.PublicKeyOid, signatureRequest.LastSignCadesType, processedSignature));
            try
            {
                provider.ReadSignature(document, stream, snapshot, signatureRequest, listener);
            }
            catch (Exception ex)
            {
                readSignatureCompletion.TrySetException(ex);
            }

            return readSignatureCompletion.Task;
        }

        private void OnImportedSignatureReadAction(TaskCompletionSource<ISignatureVerificationResult> readSignatureCompletion, ProcessedImportedSignature processedSignature)
        {
            // IsSignatureValid is true only for SignatureCheckResult.Valid; every other check
            // result maps to false.
            var pluginSignatureVerificationResult = new PluginSignatureVerificationResult
            {
                PublicKeyOid = processedSignature.PublicKeyOid,
                CadesType = processedSignature.CadesType,
                IsSignatureValid = processedSignature.IsValid == SignatureCheckResult.Valid,
                IsCertificateValid = processedSignature.IsCertificateValid,
                ErrorMessage = processedSignature.InvalidMessage,
                SignerName = processedSignature.SignerName,
                SignerRole = processedSignature.SignerRole,
                SignDate = processedSignature.SignDate
            };
            // TrySetResult lets only the first callback win; a repeated callback is ignored
            // instead of throwing.
            readSignatureCompletion.TrySetResult(pluginSignatureVerificationResult);
        }

        private void OnSignatureReadAction(TaskCompletionSource<ISignatureVerificationResult> readSignatureCompletion, string publicKeyOid, CadesType cadesType, ProcessedSignature processedSignature)
        {
            var pluginSignatureVerificationResult = new PluginSignatureVerificationResult
            {
                PublicKeyOid = publicKeyOid,
                CadesType = cadesType,
                IsSignatureValid = processedSignature.IsValid == SignatureCheckResult.Valid,
                IsCertificateValid = processedSignature.IsCertificateValid,
                ErrorMessage = processedSignature.InvalidMessage,
                SignerName = processedSignature.SignerName,
                SignerRole = processedSignature.SignerRole,
                SignDate = processedSignature.SignDate
            };
            readSignatureCompletion.TrySetResult(pluginSignatureVerificationResult);
        }

        public async Task<ISigningResult> SignAsync(Stream stream, ICertificate cert)
        {
            // Because this method is async, a missing provider surfaces as a faulted task, unlike
            // the other methods here.
            var provider = _manager.GetCryptoProvider3(cert.PublicKeyOid);
            if (provider == null)
            {
                throw new PilotException(Welletec.Pilot.XpsRender.Properties.Resources.СryptoProviderExtensionNotFound);
            }

            // The provider writes the signature, OID and CAdES data into this object; it is
            // returned only after the provider's task has finished.
            var result = new SignatureResult();
            await provider.SignAsync(stream, cert, result);
            return result;
        }
    }

    /// <summary>
    /// A settable property bag through which the provider reports a signing result.
    /// </summary>
    class SignatureResult: ISigningResult
    {
        public string SignatureBase64 { get; set; }
        public string PublicKeyOid { get; set; }
        public CadesType CadesType { get; set; }
        public bool IsAdvancementRequired { get; set; }

    }
}
