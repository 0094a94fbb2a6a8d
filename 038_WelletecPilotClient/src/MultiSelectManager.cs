/*
 * Acts on a selection of documents: emailing their files, adding signature requests, signing them
 * and saving XPS files with injected graphic layers and barcodes. The constructor builds the
 * FileSaveProvider that backs both forwarded events and two save properties, while
 * DocumentFileSaveProvider exists only after Initialize. The signing paths first grant each signer
 * the access they lack through ImproveAccessRights, then load the displayed file and work on that
 * stream. Emailing saves the files into the temp folder, then hands their paths to a background
 * STA thread that attaches them and sends the mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client
{
    public class MultiSelectManager : IMultiSelectManager, IDocumentSigner, IXpsFileSaver
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IClientFileSaver _clientFileSaver;
        /// <summary>
        /// Signing failures are reported here and then rethrown; mail errors are only reported
        /// here, from the sending thread.
        /// </summary>
        public IExceptionListener ExceptionListener { get; private set; }
        private readonly IBarcodeLabelsMerger _barcodeMerger;
        private readonly FileSaveProvider _fileSaveProvider;
        /// <summary>
        /// Paths gathered during one SendByEmailAsync call; cleared at the start of each call.
        /// </summary>
        private readonly List<string> _filesToSend = new List<string>();
        private readonly IMapi _mapi;
        private readonly IZipManager _zipManager;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Null until Initialize has been called.
        /// </summary>
        private DocumentFileSaveProvider _documentFileSaveProvider;

        public MultiSelectManager(IContextWrapper context, IDialogService dialogService, IExceptionListener exceptionListener, IZipManager zipManager, IMapi mapi, IClientFileSaver clientFileSaver, IBarcodeLabelsMerger barcodeMerger, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dialogService = dialogService;
            _zipManager = zipManager;
            ExceptionListener = exceptionListener;
            _mapi = mapi;
            _clientFileSaver = clientFileSaver;
            _barcodeMerger = barcodeMerger;
            _dispatcher = dispatcher;
            // One provider serves XpsFileContentProvider, FileSaveProvider and both forwarded
            // events.
            _fileSaveProvider = new FileSaveProvider(_context, ExceptionListener, clientFileSaver, _dispatcher);
        }

        /// <summary>
        /// Builds default collaborators; the barcode merger given to ClientFileSaver and the one
        /// stored in _barcodeMerger are separate instances, each with its own XpsWriter.
        /// </summary>
        public MultiSelectManager(IContextWrapper context, IDialogService dialogService, IExceptionListener exceptionListener, IZipManager zipManager, IContextThreadDispatcher dispatcher)
            : this(context, dialogService, exceptionListener, zipManager, new Mapi(), new ClientFileSaver(context, new BarcodeLabelsMerger(new XpsWriter(dispatcher), new BarcodeCreator()),
                dispatcher, new XpsWriter(dispatcher), new FloatingElementsReaderWriter(), dialogService, new UpdatableXpsOrPdfPartDownloaderFactory()), new BarcodeLabelsMerger(new XpsWriter(dispatcher), new BarcodeCreator()), dispatcher)
        {
        }

        /// <summary>
        /// Must run before DocumentFileSaveProvider is read; calling it again replaces the
        /// provider.
        /// </summary>
        public void Initialize(IReportExtension2 reportExtension)
        {
            _documentFileSaveProvider = new DocumentFileSaveProvider(ExceptionListener, _context, _clientFileSaver, reportExtension);
        }

        public event EventHandler<FileNameArgs> ShowErrorDialogEvent
        {
            // Handlers are attached to the provider itself, so no handler list is kept here.
            add { _fileSaveProvider.ShowErrorDialogEvent += value; }
            remove { _fileSaveProvider.ShowErrorDialogEvent -= value; }
        }

        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged
        {
            add { _fileSaveProvider.SaveAsImageProgressChanged += value; }
            remove { _fileSaveProvider.SaveAsImageProgressChanged -= value; }
        }

        public Task SendByEmailAsync(IEnumerable<IDocumentObject> selectedObjects)
        {
            _filesToSend.Clear();

            var mapTempPath = SpecialDirectoryProvider.GetMapiTempPath();
            // Clears the folder's top-level files left by earlier sends before new files are
            // written.
            Array.ForEach(Directory.GetFiles(mapTempPath), File.Delete);

            // The returned task ends once the files are saved and the mail thread is started, not
            // when the mail has been sent.
            return StartSendingFilesByMailAsync(selectedObjects);
        }

        /// <summary>
        /// Loads the displayed file, grants rights, injects the graphic layer into a new file and
        /// builds the requests on it; with no displayed file it returns an empty array and changes
        /// nothing.
        /// </summary>
        public async Task<IEnumerable<INSignatureRequest>> AddSignatureRequestsAsync(IDocumentObject obj, IReadOnlyList<PositionSigner> addedOrgUnits, CreateVersion createVersion)
        {
            var repository = _context.GetRepository();
            var backend = repository.AsBackend();

            var file = obj.Files.GetDisplayedFile();
            if (file != null)
            {
                try
                {
                    var fileLoadOperationFactory = _context.GetFileLoadOperationFactory();
                    var graphicLayerFactory = new GraphicLayerFactory(obj, _context, _dispatcher);

                    using (var stream = await fileLoadOperationFactory.LoadFileAsync(file))
                    {
                        // ImproveAccessRights applies its own modifier, so rights are saved even
                        // if a later step throws.
                        ImproveAccessRights(obj, backend, addedOrgUnits);

                        var signerRequest = new PilotSignatureRequest(backend, _context, repository, _dispatcher);

                        // Gathers the changes from injection and request building; Apply runs only
                        // after the requests are built, so a failure before then skips it.
                        var modifier = new Modifier(backend);
                        var importer = graphicLayerFactory.GetImporter();
                        var layer = importer.Load();
                        var appliedGraphicLayerElements = layer.GraphicLayerElements;

                        var injector = new GraphicLayersInjector(obj, _dispatcher, _barcodeMerger, modifier, _context);
                        // The layer elements are written into a new file made from the loaded
                        // stream; injectedFiles receives the files produced, and the context is
                        // disposed after the requests are built.
                        using (var documentContext = new DocumentContext(injector.InjectToNewFile(_context, stream, appliedGraphicLayerElements, null, out var injectedFiles), new XpsDocumentStrategy()))
                        {
                            var requests = signerRequest.BuildVirtualRequests(modifier, obj.Id, backend, addedOrgUnits, documentContext, injectedFiles, createVersion, file.Name);

                            modifier.Apply();

                            return requests;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reported, then rethrown so the caller still sees the failure.
                    ExceptionListener.HandleError(e);
                    throw;
                }
            }

            return Array.Empty<INSignatureRequest>();
        }

        /// <summary>
        /// The older task operations' form: the positions' requests are added to each document in
        /// turn, each getting a new version, and onCompleted is called once all are added.
        /// </summary>
        public async Task AddSignatureRequestsAsync(IEnumerable<IDocumentObject> objs, IEnumerable<PositionSigner> addedOrgUnits, Action onCompleted)
        {
            // Materialized once so the same list is reused for every document.
            var positionSigners = addedOrgUnits.ToList();
            // Documents run one at a time; an exception ends the loop and onCompleted is not
            // called.
            foreach (var obj in objs)
                await AddSignatureRequestsAsync(obj, positionSigners, CreateVersion.Always);
            onCompleted?.Invoke();
        }

        /// <summary>
        /// The older task commands' form with signing: each document's signers get their rights as
        /// in AddSignatureRequestsAsync, then Signer adds the positions' requests to its displayed
        /// file and signs orgUnitToSign's one with the certificate; onCompleted is called once all
        /// are done. Failures are reported to the listener and rethrown.
        /// </summary>
        public async Task AddSignatureRequestsAndSignAsync(IEnumerable<IDocumentObject> objs, IEnumerable<PositionSigner> addedOrgUnits,
            PositionSigner orgUnitToSign, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, Action onCompleted)
        {
            // The org units are copied into a list for the Signer.
            await SignAsync(objs, new Xps.Signature.Signer(addedOrgUnits.ToList(), orgUnitToSign), certificate, onCompleted);
        }

        /// <summary>
        /// Gives the signer's positions their rights on each document, then signs its displayed
        /// file with the signer and the certificate; then calls onCompleted.
        /// </summary>
        public async Task SignAsync(IEnumerable<IDocumentObject> objs, Xps.Signature.ISigner signer,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, Action onCompleted)
        {
            var backend = _context.GetRepository().AsBackend();
            foreach (var obj in objs)
            {
                var file = obj.Files.GetDisplayedFile();
                // Documents without a displayed file are skipped, and their signers get no rights
                // either.
                if (file == null)
                    continue;
                try
                {
                    ImproveAccessRights(obj, backend, signer.OrgUnitsToAdd);
                    using (var stream = await _context.GetFileLoadOperationFactory().LoadFileAsync(file))
                    {
                        // The manager itself is passed as the last argument.
                        signer.Sign(stream, _barcodeMerger, _context, obj, certificate, backend, file, _dispatcher, this);
                    }
                }
                catch (Exception e)
                {
                    ExceptionListener.HandleError(e);
                    throw;
                }
            }
            // Reached only when every document finished without an exception.
            onCompleted?.Invoke();
        }

        /// <summary>
        /// Grants each signer Agreement when they lack it, and Read as well when the unit is a
        /// position. All grants are saved together in one Apply, and only when something changed.
        /// </summary>
        private void ImproveAccessRights(IDocumentObject selectedObject, IBackend backend, IEnumerable<PositionSigner> orgUnitsToAdd)
        {
            // Security and org units are fetched once per call and shared by all signers.
            var objectSecurity = backend.GetObjectSecurity();
            var organisationUnits = backend.GetOrganisationUnits();
            var systemObject = selectedObject.DObject;

            var modifier = new Modifier(backend);
            foreach (var signer in orgUnitsToAdd)
            {
                // Access is computed for the person on the position when there is one, otherwise
                // for the position itself.
                var person = backend.GetPersonOnPosition(signer.PositionId);
                // The async calls are blocked on with GetAwaiter().GetResult(), so their
                // exceptions surface unwrapped.
                var accessLevel = objectSecurity.CalcAccessAsync(systemObject, person != null
                    ? AccessSubject.ByPerson(person)
                    : AccessSubject.ByPosition(signer.PositionId, organisationUnits)).GetAwaiter().GetResult();

                if (!accessLevel.HasFlag(AccessLevel.Agreement))
                {
                    AccessRightsHelper.ImproveAccessRightsAsync(modifier, backend, new[] { systemObject.Id }, signer.PositionId, AccessLevel.Agreement).GetAwaiter().GetResult();
                }

                // Checked against the level computed before the Agreement grant; View is added
                // only for units found in the org unit map whose kind is Position.
                if (organisationUnits.TryGetValue(signer.PositionId, out var unit) && !accessLevel.HasFlag(AccessLevel.View) && unit.Kind == OrgUnitKind.Position)
                {
                    AccessRightsHelper.ImproveAccessRightsAsync(modifier, backend, new[] { systemObject.Id }, signer.PositionId, AccessLevel.View).GetAwaiter().GetResult();
                }
            }

            // Apply is skipped when no grant was queued.
            if (modifier.AnyChanges())
            {
                modifier.Apply();
            }
        }

        public IXpsFileContentProvider XpsFileContentProvider => _fileSaveProvider;
        public IFileSaveProvider FileSaveProvider => _fileSaveProvider;
        /// <summary>
        /// Null until Initialize has been called.
        /// </summary>
        public IDocumentFileSaveProvider DocumentFileSaveProvider => _documentFileSaveProvider;

        public IZipManager ZipManager => _zipManager;

        public Task<MemoryStream> SaveXpsFileWithInjectionsAsync(IDocumentObject obj, INFile file, Stream xpsStream, GraphicLayerOption option = GraphicLayerOption.None)
        {
            // True when at least one IDocumentCryptoProvider extension is registered; this flag is
            // passed to SaveXpsFileAsync.
            var checkSignPlugin = _context.GetExtensionsService()
                .GetService<IDocumentCryptoProvider>().FirstOrDefault() != null;
            // A new saver is built for each call rather than reusing _clientFileSaver; it shares
            // the stored barcode merger.
            var clientFileSaver = new ClientFileSaver(_context, _barcodeMerger, _dispatcher,
                new XpsWriter(_dispatcher), new FloatingElementsReaderWriter(), _dialogService,
                new UpdatableXpsOrPdfPartDownloaderFactory());
            return clientFileSaver.SaveXpsFileAsync(obj, file, xpsStream, checkSignPlugin, option);
        }

        private async Task StartSendingFilesByMailAsync(IEnumerable<IDocumentObject> selectedObjects)
        {
            foreach (var obj in selectedObjects)
            {
                // Only files whose names pass IsXpsOrPdfAlike are sent; each is loaded and saved
                // in turn.
                foreach (var file in obj.Files.Where(f => f.Name.IsXpsOrPdfAlike()))
                {
                    using (var stream = await _context.GetFileLoadOperationFactory().LoadFileAsync(file))
                    {
                        var tempFilePath = SpecialDirectoryProvider.GetMapiTempPath();

                        var options = new FileSaverOptions();

                        var commonFile = new CommonSavableFile(file, file.Name);

                        // One document file can yield several saved paths, and every one of them
                        // is attached.
                        var resourceFiles = await _clientFileSaver.SaveFileAsync(obj, commonFile, stream, Path.GetDirectoryName(tempFilePath), options);

                        _filesToSend.AddRange(resourceFiles);
                    }
                }
            }

            // With nothing saved, no thread is started and no mail is sent.
            if (!_filesToSend.Any())
            {
                return;
            }

            // The thread gets its own copy, so clearing _filesToSend on a later call does not
            // change what it attaches.
            var filesToSend = _filesToSend.ToList();
            var thread = new System.Threading.Thread(() =>
            {
                foreach (var file in filesToSend)
                {
                    _mapi.AddAttachment(file);
                }

                // Only codes above 1 are reported, with the text from GetError as the inner
                // exception; codes 0 and 1 pass silently.
                var errorCode = _mapi.SendMail("", "");
                if (errorCode > 1)
                    ExceptionListener.HandleError(new Exception(Welletec.Pilot.XpsRender.Properties.Resources.SendingMailError, new Exception(_mapi.GetError(errorCode))));
            })
            {
                // A background thread does not keep the process alive; it is named after this
                // class.
                IsBackground = true,
                Name = GetType().Name
            };

            // The apartment state has to be set before Start, since it cannot be changed once the
            // thread runs.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }
    }
}
