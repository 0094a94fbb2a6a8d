/*
 * Shows a document object's displayed file in a read-only preview for extensions.
 * ExtensionDocumentViewControl resolves the displayed file from the object's actual snapshot and
 * asks the container factory for a view. It wires signature, annotation, barcode and graphic-layer
 * factories into the view's preview model, then hands loading to LoadingDocumentContext. That
 * context waits a short delay, starts a file load operation, and on completion shows the document
 * or an error on the UI thread. UpdateInteractions repeats the lookup, pushes an update mask and
 * replaces the loading context. Dispose clears the view and ends the current loading context.
 */
using System;
using System.Windows;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// _file stays null when the object has no displayed file, and then no update logic or loading
    /// context is created.
    /// </summary>
    internal class ExtensionDocumentViewControl : IDocumentViewControl
    {
        private Guid _objId;
        private DocumentUserControl _viewControl;
        private ViewDependencies _dependencies;
        private IDocumentContainerFactory _factory;
        private IProjectionsRepository _repository;
        private IViewModelContext _viewModelContext;
        private IContextWrapper _contextWrapper;
        private XpsUpdateLogics _xpsUpdateLogics;
        private LoadingDocumentContext _loadingContext;
        private INFile _file;
        /// <summary>
        /// This is the creation time of the snapshot read in Initialize, and it is passed to the
        /// annotation factory on every InitPreview call.
        /// </summary>
        private DateTime _version;

        public ExtensionDocumentViewControl(Guid objId, IDocumentContainerFactory factory,
                                            IProjectionsRepository repository, IViewModelContext viewModelContext,
                                            IContextWrapper contextWrapper, ViewDependencies dependencies)
        {
            _objId = objId;
            _dependencies = dependencies;
            _factory = factory;
            _repository = repository;
            _viewModelContext = viewModelContext;
            _contextWrapper = contextWrapper;
            // Initialize runs from the constructor, so View is available as soon as the control is
            // built.
            Initialize();
        }

        public FrameworkElement View { get { return _viewControl; } }

        public void Initialize()
        {
            var projObject = _repository.GetObject(_objId);
            _file = DocumentObject.GetDisplayedFile(projObject.ActualFileSnapshot.Files);
            _version = projObject.ActualFileSnapshot.Created;
            // An empty url is passed when there is no displayed file, so the view is still created
            // but nothing is loaded into it.
            var url = _file == null ? string.Empty : _file.Name;
            _viewControl = _factory.GetDocumentView(url, _dependencies.AnnotationProxy, _dependencies.ExtensionRenderHostApp,
                                                    _dependencies.CompareManager, new EmptyComparableTabProvider(),
                                                    null,
                                                    null,
                                                    _dependencies.AccessChecker,
                                                    _dependencies.HandlerReceiver, _dependencies.LongProcessDialogManager,
                                                    _dependencies.SdkRenderCommandsExtender,
                                                    _repository,
                                                    _dependencies.ExtensionsService,
                                                    _viewModelContext.DialogService);
            // Update logic and loading are set up only when there is a file. UpdateInteractions
            // relies on this by returning early when _file is null.
            if (_file != null)
            {
                // The update logic is built from the first file and the snapshot's files.
                // GetUpdateMask later receives the new ones.
                _xpsUpdateLogics = new XpsUpdateLogics(_file, projObject.ActualFileSnapshot.Files);
                _loadingContext = new LoadingDocumentContext(projObject.Source, _file, _viewModelContext.DialogService, _contextWrapper, _viewControl.ViewModel);
                // Factories are set before loading is scheduled, so they are in place when the
                // delayed load shows the document.
                InitPreview(_viewControl.ViewModel, projObject, _version);
                _loadingContext.LoadAndDisplayFile();
            }
        }

        public void UpdateInteractions()
        {
            // With no file at Initialize, nothing was set up to refresh, so a file added to the
            // object later is not shown by this control.
            if (_file == null)
                return;
            var projObject = _repository.GetObject(_objId);
            _file = DocumentObject.GetDisplayedFile(projObject.ActualFileSnapshot.Files);
            // The mask is computed from the new files, the newly resolved file and the attribute
            // values. It is applied only when some flag is set.
            var flagsForUpdate = _xpsUpdateLogics.GetUpdateMask(projObject.ActualFileSnapshot.Files,
                                                                _file, projObject.Attributes.Values);
            if (flagsForUpdate != EUpdateFlag.UpdateNone)
            {
                _viewControl.ViewModel.AddUpdateMask(flagsForUpdate);
            }
            InitPreview(_viewControl.ViewModel, projObject, _version);
            // The old context is disposed first, so its scheduled load or running operation is
            // stopped before a new one is scheduled.
            _loadingContext.Dispose();
            _loadingContext = new LoadingDocumentContext(projObject.Source, _file, _viewModelContext.DialogService, _contextWrapper, _viewControl.ViewModel);
            _loadingContext.LoadAndDisplayFile();
        }

        private void InitPreview(IPreviewModel previewModel, IObject obj, DateTime version)
        {
            // The preview is always marked actual and read-only, and the same actual flag is given
            // to DocumentObject.
            const bool isActual = true;
            previewModel.IsActual = isActual;
            previewModel.IsReadOnly = true;

            var docObject = new DocumentObject(obj, isActual);

            // A new crypto provider and all four factories are created on each call, so an update
            // replaces every factory on the preview model.
            var cryptoProvider = new CryptoProviderManager(_dependencies.ExtensionsService, _viewModelContext.DialogService.UiThreadDispatcher);
            var signatureFactory = new PilotSignatureFactory(_contextWrapper, docObject,
                _dependencies.MultiSelectManager, _dependencies.MultiSelectManager,
                _viewModelContext.DialogService,
                _viewModelContext.DialogService.UiThreadDispatcher,
                cryptoProvider);

            var annotationFactory = new Client.Annotations.PilotAnnotationFactory(_contextWrapper,
                _viewModelContext.DialogService, docObject,
                new Client.Xps.Annotations.ChatControlProvider(new ExtensionChatControlsProvider(_viewModelContext)),
                version);

            var barcodeLabelFactory = new Client.Xps.Barcode.PilotBarcodeLabelsFactory(docObject, _contextWrapper,
                _viewModelContext.DialogService.UiThreadDispatcher, _contextWrapper.GetRepository().AsBackend());

            var graphicLayerFactory = new Client.Xps.GraphicLayer.GraphicLayerFactory(docObject, _contextWrapper,
                _viewModelContext.DialogService.UiThreadDispatcher);

            // For example, an object with id G and title T gives the description "{G}T".
            var pageDescription = "{" + obj.Id + "}" + obj.Title;

            previewModel.SetFactories(signatureFactory, annotationFactory, barcodeLabelFactory, graphicLayerFactory, pageDescription);

            // An opened event is published here, and again by LoadingDocumentContext after a
            // successful load.
            _repository.PublishAutomationEvent(new DocumentOpenedAutomationEventArgs(obj.Source));
        }

        public void Dispose()
        {
            // Each null check lets Dispose run even if Initialize stopped partway; clearing _file
            // makes GetDisplayedFile return null afterwards.
            if (_viewControl != null) _viewControl.Clear();
            if (_loadingContext != null) _loadingContext.Dispose();
            _file = null;
        }

        public IFile GetDisplayedFile()
        {
            if (_file == null) return null;
            // Wraps the INFile in a new data object on each call.
            return DataObjects.Create(_file);
        }
    }

    internal class LoadingDocumentContext : IDisposable
    {
        /// <summary>
        /// Loads start this long after LoadAndDisplayFile, through the DelayedExecutor that Dispose
        /// stops.
        /// </summary>
        static private readonly TimeSpan OpenDocumentDelay = TimeSpan.FromMilliseconds(600);

        private IDialogService _dialogService;
        private IContextWrapper _context;
        private INObject _obj;
        private INFile _file;
        private readonly DelayedExecutor _dExecutor;
        private IPreviewModel _previewModel;
        private IFileLoadOperation _fileLoadOperation;

        public LoadingDocumentContext(INObject obj, INFile file, IDialogService dialogService, IContextWrapper context, IPreviewModel previewModel)
        {
            _obj = obj;
            _file = file;
            _dExecutor = new DelayedExecutor(OpenDocumentDelay);
            _dialogService = dialogService;
            _context = context;
            _previewModel = previewModel;
        }

        public void LoadAndDisplayFile()
        {
            if (_file == null) return;

            // The operation is created inside the delayed action, so _fileLoadOperation stays null
            // until the delay has passed.
            _dExecutor.Schedule(() =>
            {
                var loadOperationFactory = _context.GetFileLoadOperationFactory();
                _fileLoadOperation = loadOperationFactory.Create(_file);
                _fileLoadOperation.Completed += OnFileLoadFileLoadOperationCompleted;
                _fileLoadOperation.Start();
            });
        }

        private void OnFileLoadFileLoadOperationCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var loadOperation = (IFileLoadOperation) sender;
            // The handler unsubscribes itself, so each operation reports completion once.
            loadOperation.Completed -= OnFileLoadFileLoadOperationCompleted;

            // Completion may arrive off the UI thread, so preview changes are marshalled through
            // the dialog service.
            _dialogService.OnUiThreadAsync(() =>
            {
                // On success the loaded document is shown and an opened automation event is
                // published for the object.
                if (loadOperation.IsCompletedSuccessfully())
                {
                    Action<global::System.Threading.Tasks.Task> endAction = null;
                    var documentContext = e.ToDocumentContext();
                    _previewModel.Show(documentContext, endAction);

                    _context.GetRepository().PublishAutomationEvent(new DocumentOpenedAutomationEventArgs(_obj));
                    return;
                }

                // Any other outcome clears the preview and then shows an error message.
                _previewModel.Clear(false);

                if (loadOperation.IsCompletedSuccessfully()) return;

                _previewModel.ShowErrorMessage();
            });
        }

        public void Dispose()
        {
            _dExecutor.Stop();

            // Only an operation that is still running is cancelled and disposed.
            if (_fileLoadOperation != null && _fileLoadOperation.State == FileLoadOperationState.Running)
            {
                _fileLoadOperation.Cancel();
                _fileLoadOperation.Dispose();
            }
        }
    }
}
