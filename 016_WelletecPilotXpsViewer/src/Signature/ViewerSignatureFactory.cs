/*
 * Supplies the signature components the viewer uses for XPS documents: a proxy, an embedded
 * signature builder, a request manager and a signing listener, and it also acts as its own
 * data-object provider. The DocumentContext and IFileSaver given to the factory are passed to
 * every signing listener it creates. The request manager creates an unsigned, additional request
 * for the current person and reports it to the loaded-signatures listener at once. When signing
 * finishes and was not cancelled, the listener saves the new signatures and rewrites the
 * visualization XPS to hold the existing signatures plus the saved ones. It then asks the
 * loaded-signatures listener to read and check them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer.Signature
{
    /// <summary>
    /// Temporary class to make Viewer working with XPS signatures.
    /// </summary>
    class ViewerSignatureFactory : ISignatureFactory, IDataObjectProvider
    {
        /// <summary>
        /// The factory only stores the context and saver; each ViewerSigningListener built by
        /// GetSigningListener receives the same pair.
        /// </summary>
        private readonly DocumentContext _currentDocumentContext;
        private readonly IFileSaver _fileSaver;

        public ViewerSignatureFactory(DocumentContext currentDocumentContext, IFileSaver fileSaver)
        {
            _currentDocumentContext = currentDocumentContext;
            _fileSaver = fileSaver;
        }

        public ISignatureProxy GetProxy()
        {
            return new SignatureProxy();
        }

        /// <summary>
        /// The builder receives only the signature manager and the loaded listener;
        /// exceptionListener is not passed on.
        /// </summary>
        public ISignatureBuilder GetBuilder(IXpsSignatureManager xpsSignatureManager, IExceptionListener exceptionListener, ISignaturesLoadedListener loadedListener)
        {
            return new EmbeddedSignatureBuilder(xpsSignatureManager, loadedListener);
        }

        public ISignatureRequestManager GetSignatureRequestManager(ISignaturesLoadedListener signaturesLoadedListener)
        {
            return new ViewerSignatureRequestManager(signaturesLoadedListener);
        }

        public ISigningListener GetSigningListener(ISignaturesLoadedListener signaturesLoadedListener)
        {
            return new ViewerSigningListener(signaturesLoadedListener, _currentDocumentContext, _fileSaver);
        }

        /// <summary>
        /// Returns the factory itself, so data-object calls come back to the members of this class.
        /// </summary>
        public IDataObjectProvider GetDataObjectProvider()
        {
            return this;
        }

        public Task<MemoryStream> SaveXpsFileWithInjectionsAsync(Stream xpsStream)
        {
            throw new NotSupportedException("SaveXpsFileWithInjections");
        }

        public ISettingsProvider GetSettingsProvider()
        {
            throw new NotImplementedException();
        }

        public List<Md5> GetExistingSignaturesBodyForActualSnapshot()
        {
            throw new NotImplementedException("GetExistingSignaturesBody is not supported in Pilot-XPS");
        }

        public IDataObject GetDataObject()
        {
            throw new NotSupportedException($"{nameof(GetDataObject)} is not supported in Pilot-XPS");
        }

        public IObject GetSourceObject()
        {
            throw new NotImplementedException($"{nameof(GetSourceObject)} is not supported in Pilot-XPS");
        }

        public Task<Stream> LoadDataObjectsFileAsync(Guid fileId)
        {
            throw new NotImplementedException($"{nameof(LoadDataObjectsFileAsync)} is not supported in Pilot-XPS");
        }

        public INObject GetSoueceObject()
        {
            throw new NotImplementedException($"{nameof(GetSoueceObject)} is not supported in Pilot-XPS");
        }
    }

    class ViewerSignatureRequestManager : ISignatureRequestManager
    {
        private readonly ISignaturesLoadedListener _listener;

        public ViewerSignatureRequestManager(ISignaturesLoadedListener listener)
        {
            _listener = listener;
        }

        public Task ShowDialogAndAddSignatureRequests()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The listener is notified synchronously, before the already-completed task is returned,
        /// so the new request is shown before any awaiting caller continues.
        /// </summary>
        public Task<INSignatureRequest> AddSignatureRequestsForCurrentPersonAsync(string role, Guid signatureRequestId)
        {
            var signature = new DSignatureRequest { Id = signatureRequestId, Role = role, IsAdditional = true };
            // The display parameters reuse the request's Id, so the entry shown to the user and
            // the returned request share one identity.
            var signatureDisplayParam = new SignatureDisplayParams(signature.Id, CadesType.CadesC, false)
            {
                CanUserSign = true,
                IsAdditional = true,
                IsSigned = false,
                Role = role
            };
            _listener.OnSignatureAdded(signatureDisplayParam);
            return Task.FromResult<INSignatureRequest>(signature);
        }

        public void AttachSignatureToFile(Guid objId, Guid fileId, Welletec.Pilot.ClientCore.Signature.ImportedSignature importedSignature)
        {
            throw new NotImplementedException();
        }
    }

    class ViewerSigningListener : ISigningListener
    {
        private readonly ISignaturesLoadedListener _onSignaturesLoadedListener;
        private readonly IFileSaver _fileSaver;
        private readonly DocumentContext _context;

        public ViewerSigningListener(ISignaturesLoadedListener signaturesLoadedListener, DocumentContext currentDocumentContext, IFileSaver saver)
        {
            _onSignaturesLoadedListener = signaturesLoadedListener;
            _fileSaver = saver;
            _context = currentDocumentContext;
        }

        /// <summary>
        /// The order matters: signatures are saved first so that _fileSaver.DigitalSignatures
        /// includes them, then the XPS is rebuilt, and only then are signatures re-read from the
        /// rebuilt stream.
        /// </summary>
        public void OnSigningCompleted(bool isCancelled, List<DigitalSignature> digitalSignature, Stream stream = null)
        {
            if (isCancelled) return;
            _fileSaver.SaveSignatures(digitalSignature);
            ReassembleSignatures(_fileSaver.DigitalSignatures, _context);
            _onSignaturesLoadedListener.ReadAndCheckSignatures();
        }          

        public void AddDefinition(SignatureDisplayParams signDisplayParam, Stream xpsStreamForSigning)
        {
        }

        /// <summary>
        /// As in OnSigningCompleted, nothing is saved on cancellation and the signatures are not
        /// reloaded.
        /// </summary>
        public void OnSigningWithoutRequestCompleted(bool isCancelled, List<DigitalSignature> digitalSignature, List<GraphicLayerElement> graphicLayers, IBarcodeLabelContent barcodeLabelContent, Stream updatedStream)
        {
            if (isCancelled) return;
            _fileSaver.SaveSignatures(digitalSignature);
            ReassembleSignatures(_fileSaver.DigitalSignatures, _context);
            _onSignaturesLoadedListener.ReadAndCheckSignatures();
        }

        /// <summary>
        /// Returns the incoming stream unchanged, so no graphic layers or barcode labels are drawn
        /// into the document before signing.
        /// </summary>
        public Stream InjectContentBeforeSigning(IContextThreadDispatcher dispatcher, Stream documentStream, IList<GraphicLayerElement> graphicLayers,
            BarcodeLabelContent labelsContent)
        {
            return documentStream;
        }

        /// <summary>
        /// Rebuilds the signature set of the visualization stream in four steps: export the
        /// signatures already present, strip every signature from the package, append
        /// newSignatures, and merge the combined list back. It then reads display parameters from
        /// the result.
        /// </summary>
        private System.Collections.ObjectModel.Collection<SignatureDisplayParams> ReassembleSignatures(List<DigitalSignature> newSignatures,
            DocumentContext context)
        {
            // Existing signatures are captured before the removal below, which strips every
            // signature from the package.
            var signaturesList = new DigitalSignatureExporter().ExportFromXps(context.GetStream());

            var xpsStream = _context.ModifyStream(DocumentUsageArea.Visualization);
            // The package is disposed before the merge, so its removals are flushed to xpsStream
            // before MergeDigitalSignatures works on the same stream.
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                XpsSignatureHelper.RemoveSignatures(package);
            }

            // For example, a document exported with 2 signatures plus 1 entry in newSignatures
            // gives a list of 3 to merge.
            signaturesList.AddRange(newSignatures);

            XpsSignatureHelper.MergeDigitalSignatures(signaturesList, xpsStream);
            // Register is called only after the merge, so the registered stream already holds the
            // combined signatures.
            xpsStream.Register();

            // The package is reopened read-only so that display parameters are built from the
            // merged content.
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
            {
                return new XpsSignatureSettings(new SignatureProxy()).GetSignatureDisplayParams(package);
            }
        }
    }
}
