/*
 * Adds signature requests to documents, each mapped to its list of positioned signers. It can also
 * strip signature files from a document or remove unsigned requests. A batch runs through
 * SignatureRequestsTask: each document is validated, then its displayed file is loaded, graphic
 * layers are merged into XPS-like content, and the request builder writes the requests. The
 * progress listener is shared by every path: each processed or cleaned document increments it, and
 * a batch that ends without cancellation adds one more step and closes the view.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IProgressListener = Welletec.Pilot.Client.Dialogs.IProgressListener;

namespace Welletec.Pilot.Client.Automation
{
    internal class DocumentSigner : Welletec.Pilot.AutomationScripts.IDocumentSigner
    {
        private readonly IContextWrapper _context;
        private readonly IModifierBackend _backend;
        private readonly IExceptionListener _exceptionListener;
        private readonly ISignatureRequestBuilder _signatureRequest;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProgressListener _progressListener;
        private readonly IDocumentValidator _documentValidator;

        public DocumentSigner(IContextWrapper context, IModifierBackend backend, 
            IExceptionListener exceptionListener, ISignatureRequestBuilder signatureRequest, 
            IContextThreadDispatcher dispatcher, IProgressListener progressListener, IDocumentValidator documentValidator)
        {
            _context = context;
            _backend = backend;
            _exceptionListener = exceptionListener;
            _signatureRequest = signatureRequest;
            _dispatcher = dispatcher;
            _progressListener = progressListener;
            _documentValidator = documentValidator;
        }
        /// <summary>
        /// Requests are built against the backend given at construction, not one supplied per call.
        /// </summary>
        public async Task AddSignatureRequestsAsync(IModifierBase modifier, IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documentsToSign, bool isVirtual, bool withShowSelectRequestTypeDialog = true, bool createVersionOnMerging = true)
        {
            await AddRequests(modifier, _backend, documentsToSign, withShowSelectRequestTypeDialog, createVersionOnMerging);
        }
        public void RemoveUnsignedSignatureRequests(IModifierBase modifier, IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documents)
        {
            _signatureRequest.RemoveUnsignedSignatureRequests(modifier, documents);
        }
        private async Task AddRequests(
            IModifierBase modifier,
            IModifierBackend backend, 
            IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documentsToSign,
            bool withShowSelectRequestTypeDialog,
            bool createVersionOnMerging)
        {
            // Validation fetches each document again by id and passes the dialog flag to the
            // validator. Processing receives the request kind supplied by the task and looks up
            // the signers by the same INObject key.
            var allSigned = await SignatureRequestsTask.StartNew(
                documentsToSign.Keys,
                (document, validationCompleteToken) =>
                {
                     var documentObj = backend.GetDocumentObject(document.Id);
                     _documentValidator.ValidateDocument(documentObj, validationCompleteToken, withShowSelectRequestTypeDialog);
                },
                async (document, requestKind) =>
                {
                    var signers = documentsToSign[document];
                    await ProcessingDelegate(modifier, backend, document, requestKind, signers, createVersionOnMerging);
                });
            // Reached only when the task was not canceled. The extra increment completes the
            // progress display before the view is closed.
            if (allSigned)
            {
                _progressListener.IncrementProgress();
                _progressListener.CloseView(false);
            }
        }

        private async Task ProcessingDelegate(
            IModifierBase modifier, IModifierBackend backend, INObject document,
            SignatureRequestKind? requestKind,
            IReadOnlyList<PositionSigner> signerList,
            bool createVersionOnMerging)
        {
            // A document with no displayed file is skipped without a progress increment, so the
            // progress count can end below the document count.
            var displayedFile = document.ActualFileSnapshot.Files.GetDisplayedFile();
            if (displayedFile == null)
                return;

            var loadOperationTask = new FileLoadOperationTask(_context.GetFileLoadOperationFactory(), _exceptionListener);
            // The await finishes only when the file operation completes. A failed load throws
            // here, so both SaveAddedRequests and the progress step are skipped for this document.
            var operationCompleteEventArgs = await loadOperationTask.LoadAsync(displayedFile, new Progress<FileOperationProgressEventArgs>());
            SaveAddedRequests(modifier, backend, operationCompleteEventArgs, document.Id, signerList, createVersionOnMerging);
            _progressListener.IncrementProgress();
        }

        public void CleanDocument(INObject document, IModifierBase modifier)
        {
            if (document.ActualFileSnapshot.Files.GetDisplayedFile() == null)
                return;
            // Keeps every file of the current snapshot except the ones identified as digital
            // signature files. The cleaned version keeps the snapshot's creation time.
            var cleanedFiles = document.ActualFileSnapshot.Files.Where(x =>
                !x.IsAnyDigitalSignatureFile(document.ActualFileSnapshot.Files));
            var documentObject = _backend.GetDocumentObject(document.Id);
            _signatureRequest.CreateCleanedDocumentVersion(documentObject, modifier, cleanedFiles.ToList(), document.ActualFileSnapshot.Created);
            _progressListener.IncrementProgress();
        }

        private void SaveAddedRequests(IModifierBase modifier,
            IModifierBackend backend,
            FileLoadOperationCompletedEventArgs e,
            Guid documentId,
            IEnumerable<PositionSigner> signers,
            bool createVersionOnMerging)
        {
            // A failure while reading, merging or building requests goes to the exception listener
            // and is not rethrown, so the caller still increments progress for this document.
            try
            {
                using (var documentStream = e.GetStream())
                {
                    var document = backend.GetDocumentObject(documentId);
                    var loader = new PilotGraphicLayerImporter(document, _context.GetFileLoadOperationFactory(), _dispatcher);
                    // The stored document's graphic layer elements are read up front, but they are
                    // injected only into XPS-like files.
                    var layerElements = loader.Load().GraphicLayerElements;
                    Stream result;
                    List<INFile> files;
                    if (e.FileName.IsXpsAlike())
                    {
                        // With versioning on, the layers go into a new file. Otherwise they go
                        // into the current file, along with barcode labels made from the document.
                        // In both cases the injector returns the files it produced through files.
                        if (createVersionOnMerging)
                        {
                            var imageInjector =
                                    new Welletec.Pilot.XpsRender.Signatures.GraphicLayersInjector(document, _dispatcher, new BarcodeLabelsMerger(new XpsWriter(_dispatcher), new BarcodeCreator()), modifier, _context);
                            result = imageInjector.InjectToNewFile(_context, documentStream, layerElements, null, out files);
                        }
                        else
                        {
                            var barcodeLabelsFactory = new PilotBarcodeLabelsFactory(document, _context, _dispatcher, backend);
                            var imageInjector =
                                    new Welletec.Pilot.XpsRender.Signatures.GraphicLayersInjector(document, _dispatcher, new BarcodeLabelsMerger(new XpsWriter(_dispatcher), new BarcodeCreator()), modifier, _context);
                            result = imageInjector.InjectToCurrentFile(barcodeLabelsFactory, documentStream, layerElements, out files);
                        }
                    }
                    else
                    {
                        // Files in other formats pass through unchanged and produce no extra
                        // files.
                        result = documentStream;
                        files = new List<INFile>();
                    }
                    using (var documentContext = new DocumentContext(result, new XpsDocumentStrategy()))
                    {
                        // The version mode follows the same flag: Always when merging into a new
                        // file, Never when merging into the current one.
                        _signatureRequest.BuildVirtualRequests(modifier, documentId, backend, signers.ToList(), documentContext, files,
                            createVersionOnMerging ? CreateVersion.Always : CreateVersion.Never, e.FileName);
                    }
                }
            }
            catch (Exception exception)
            {
                _exceptionListener.HandleError(exception);
            }
        }
    }
}
