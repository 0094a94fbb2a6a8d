/*
 * Forms the shared core of dialogs that create or edit an object through a card and an optional
 * file. The card's validity changes requery the open-file command, and CanApplyChanges combines
 * that validity with the preview's loading state. A file chosen through the open dialog or a
 * plugin's file-path event goes through SetFilePath to the DocumentInfo setter. The setter builds
 * a fresh document context and preview through the observer from SetDocumentObserver, attaches
 * create-mode annotation and signature models, and draws labels from the card values. The static
 * helpers validate, check uniqueness and build labels, showing their dialogs on the UI thread from
 * worker threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard;
using Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// Base of the object create and edit dialogs: owns the object card, the document preview of
    /// the chosen file and the static helpers the task and workflow commands share.
    /// </summary>
    public abstract class ObjectDialogViewModel : PropertyChangedBase, IDocumentObservable, IDisposable
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly DelegateCommand _openFileCommand;
        private readonly PluginObjectDialogPreviewModifier _previewModifier;
        private string _displayName;
        private bool _isReasonVisible;
        private bool _isOpenFileAfterCreationVisible;
        private bool _isOpenFileAfterCreation;

        protected readonly INType _objectType;
        protected readonly IContextWrapper _context;
        protected readonly IDialogService _dialogService;
        protected readonly IProjectionsRepository _repository;
        protected readonly IAccessChecker _accessChecker;
        protected readonly ObjectCardViewModel _objectCardViewModel;
        /// <summary>
        /// Must be set through SetDocumentObserver before DocumentInfo is assigned while a preview
        /// is allowed; the setter uses it without a null check.
        /// </summary>
        protected IDocumentObserver _documentObserver;
        protected IPreviewModel _documentPreviewModel;
        /// <summary>
        /// Context of the shown file; the setter disposes the previous one before making the next,
        /// and Dispose releases the last.
        /// </summary>
        protected DocumentContext _documentContext;
        protected DocumentInfo _documentInfo;
        protected DocumentFilesViewModelBase _documentFilesViewModel;
        /// <summary>
        /// Barcode payload from SetDocumentBarcodeContent, null until set; passed to the labels
        /// factory on each rebuild.
        /// </summary>
        protected string _documentLink;
        /// <summary>
        /// Set whenever a file is chosen; this class never clears it.
        /// </summary>
        protected bool _isNewDocumentLoaded;
        /// <summary>
        /// Reset to false for each new file and set by the preview's rotate event, so it reports a
        /// rotation of the current file only.
        /// </summary>
        protected bool _isRotated;
        /// <summary>
        /// Set first in Dispose; from then on the DocumentInfo setter stores the value but builds
        /// no preview.
        /// </summary>
        protected bool _unloaded;

        protected ObjectDialogViewModel(INType objectType, IViewModelContext viewModelContext, IAccessChecker accessChecker)
        {
            _objectType = objectType;
            _viewModelContext = viewModelContext;
            _context = viewModelContext.Context;
            _dialogService = viewModelContext.DialogService;
            _repository = _context.GetRepository();
            _accessChecker = accessChecker;
            _objectCardViewModel = new ObjectCardViewModel(viewModelContext.ObjectCardContext);
            // Every validity change of the card goes through OnIsValidInputChanged, which
            // subclasses can extend.
            _objectCardViewModel.IsValidInputChanged += (sender, args) => OnIsValidInputChanged();
            // Opening a file is allowed only while the subclass's CanEditFile agrees.
            _openFileCommand = new DelegateCommand(OpenFile, CanEditFile);
            _previewModifier = new PluginObjectDialogPreviewModifier();
            // A path set through the plugin modifier is loaded as if the user had picked it;
            // Dispose unhooks this.
            _previewModifier.FilePathChanged += FilePathChanged;
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public ObjectCardViewModel ObjectCardViewModel => _objectCardViewModel;

        public DocumentFilesViewModelBase DocumentFilesViewModel => _documentFilesViewModel;

        public abstract ICommand DefaultSaveCommand { get; }

        public ICommand OpenFileCommand => _openFileCommand;

        public bool IsReasonVisible
        {
            get => _isReasonVisible;
            set
            {
                _isReasonVisible = value;
                NotifyOfPropertyChange(nameof(IsReasonVisible));
            }
        }

        public bool IsOpenFileAfterCreationVisible
        {
            get => _isOpenFileAfterCreationVisible;
            set
            {
                _isOpenFileAfterCreationVisible = value;
                NotifyOfPropertyChange(nameof(IsOpenFileAfterCreationVisible));
            }
        }

        public bool IsOpenFileAfterCreation
        {
            get => _isOpenFileAfterCreation;
            set
            {
                _isOpenFileAfterCreation = value;
                NotifyOfPropertyChange(nameof(IsOpenFileAfterCreation));
            }
        }

        /// <summary>
        /// The chosen file shown in the preview in create mode: its signatures are created fresh
        /// and its labels are built from the card values.
        /// </summary>
        protected internal virtual DocumentInfo DocumentInfo
        {
            get => _documentInfo;
            set
            {
                _documentInfo = value;
                // The value is stored even when no preview is built, so the getter still returns
                // it after Dispose or when CanShowPreview refuses.
                if (_unloaded || !CanShowPreview())
                    return;

                var dispatcher = _dialogService.UiThreadDispatcher;
                _documentContext?.Dispose();
                _documentContext = _documentInfo.ToDocumentContext();
                // Annotations are tied to the object id the subclass gives.
                var annotationProxy = new AnnotationProxy(_repository, dispatcher, GetCurrentObjectId(), _viewModelContext, _accessChecker);
                _documentPreviewModel = _documentObserver.DocumentChanged(
                    _documentInfo.Name,
                    annotationProxy,
                    new PilotHostApp(XpsRenderType.PilotIceCreateMode, dispatcher),
                    _accessChecker,
                    new DefaultHandlerReciever(),
                    new DefaultLongProcessDialogManager(),
                    new EmptySdkRenderCommandsExtender(),
                    _repository, _context.GetExtensionsService(), _dialogService);
                // The signature model gets this same annotation model, so signatures and
                // annotations in create mode work on one set.
                var annotationViewModel = new CreateModeAnnotationViewModel(_documentContext, dispatcher, _repository, annotationProxy);
                _documentPreviewModel.AnnotationViewModel = annotationViewModel;
                _documentPreviewModel.SignatureViewModel = new CreateModeSignatureViewModel(_documentContext, _accessChecker,
                    annotationViewModel, _context.GetExtensionsService(), _dialogService, _repository);
                _documentPreviewModel.DocumentRotatedEventHandler += RotatedEventHandler;
                _documentPreviewModel.PropertyChanged += DocumentPreviewModel_PropertyChanged;
                _documentPreviewModel.Show(_documentContext);
                // Labels take the current card values and DisplayName as the print title.
                UpdateDocumentPreviewGraphicLayerLabels(_context, dispatcher, _documentPreviewModel, _documentLink, DisplayName,
                    _objectType, _objectCardViewModel, _documentPreviewModel.BarcodeLabelsContent, this);

                NotifyOfPropertyChange(nameof(DocumentInfo));
                // Requeries the open-file command once the new preview is in place.
                OnIsValidInputChanged();
            }
        }

        public void SetDocumentObserver(IDocumentObserver documentObserver)
        {
            _documentObserver = documentObserver;
        }

        /// <summary>
        /// Shows the document in the observer's preview with no object behind it (no annotations,
        /// all access granted) and returns the preview model.
        /// </summary>
        public static IPreviewModel SetDocumentInfo(DocumentInfo documentInfo, IDocumentObserver documentObserver)
        {
            // No dispatcher, repository, extensions service or dialog service is passed, and the
            // access checker grants everything.
            var previewModel = documentObserver.DocumentChanged(
                documentInfo.Name,
                new EmptyAnnotationProxy(),
                new PilotHostApp(XpsRenderType.PilotIceCreateMode, null),
                new PredefinedAccessChecker(true),
                new DefaultHandlerReciever(),
                new DefaultLongProcessDialogManager(),
                new EmptySdkRenderCommandsExtender(),
                null, null, null);
            previewModel.Show(documentInfo.ToDocumentContext());
            return previewModel;
        }

        /// <summary>
        /// Rebuilds the barcode and text labels from the current card values and hands them to
        /// the preview; returns the new labels factory.
        /// </summary>
        public static IBarcodeLabelsFactory UpdateDocumentPreviewGraphicLayerLabels(IContextWrapper context, IContextThreadDispatcher dispatcher,
            IPreviewModel previewModel, string documentLink, string printTitle, INType objectType, ObjectCardViewModel objectCardViewModel,
            BarcodeLabelContent barcodeLabelContent, ObjectDialogViewModel owner)
        {
            // Card values are copied by key as DValues at the moment of the call; later edits show
            // only after another call.
            var barcodeLabelsFactory = new PilotCreateBarcodeLabelsFactory(objectType,
                objectCardViewModel.Values.ToDictionary(x => x.Key, x => x.Value.DValue), documentLink, barcodeLabelContent, dispatcher, context);
            previewModel.SetFactories(null, null, barcodeLabelsFactory, new PilotCreateGraphicLayerFactory(), printTitle);
            // Asks the preview to redraw the barcode, the text labels and the graphic layer.
            previewModel.AddUpdateMask(EUpdateFlag.UpdateBarcode | EUpdateFlag.UpdateTextLabels | EUpdateFlag.UpdateGraphicLayer);
            return barcodeLabelsFactory;
        }

        /// <summary>
        /// The barcode carries a link to the object at the given time.
        /// </summary>
        protected void SetDocumentBarcodeContent(Guid objectId, DateTime time)
        {
            // Only stored here; the next label rebuild, such as the DocumentInfo setter, picks it
            // up.
            _documentLink = Barcode.Base64.EncodeDocumentLink(objectId, time.Ticks);
        }

        protected virtual void OpenFile()
        {
            // Single selection with DisplayName as the title; any result but true leaves the
            // current file unchanged.
            if (_dialogService.ShowOpenFileDialog(DisplayName, null, false, null, out var filePaths) != true)
                return;
            SetFilePath(filePaths.First());
        }

        protected void SetFilePath(string path)
        {
            // The flags are set before the assignment, which may rebuild the preview.
            _isNewDocumentLoaded = true;
            _isRotated = false;
            DocumentInfo = new DocumentInfo(path);
        }

        protected virtual void FilePathChanged(object sender, ObjectDialogFileChangeEventArgs args)
        {
            SetFilePath(args.Path);
        }

        protected virtual void RotatedEventHandler(object sender, DocumentRotatedEventArgs documentRotatedEventArgs)
        {
            _isRotated = true;
        }

        protected void DocumentPreviewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CanApplyChanges reads IsLoading, so its change triggers the same requery as a change
            // of card validity.
            if (e.PropertyName == nameof(IPreviewModel.IsLoading))
                OnIsValidInputChanged();
        }

        protected virtual bool CanShowPreview()
        {
            return true;
        }

        protected abstract bool CanEditFile();

        protected abstract Guid GetCurrentObjectId();

        protected bool CanApplyChanges()
        {
            // Needs valid card input and, when a preview exists, a finished load; with no file
            // chosen only the card counts.
            return _objectCardViewModel.IsValidInput && (_documentPreviewModel == null || !_documentPreviewModel.IsLoading);
        }

        protected virtual void OnIsValidInputChanged()
        {
            _openFileCommand.RaiseCanExecuteChanged();
        }

        public void Dispose()
        {
            // Set before Dispose(bool), so subclass cleanup and any later DocumentInfo assignment
            // see the dialog as unloaded.
            _unloaded = true;
            Dispose(true);
            _previewModifier.FilePathChanged -= FilePathChanged;
            _previewModifier.Dispose();
            _documentContext?.Dispose();
        }

        /// <summary>
        /// Subclasses release their own resources here; Dispose calls it with true.
        /// </summary>
        protected virtual void Dispose(bool isDisposed)
        {
        }

        /// <summary>
        /// Inherited attributes show the value of an ancestor's attribute and are never written
        /// from the card.
        /// </summary>
        public static bool IsInheritedAttribute(INType type, string attributeName)
        {
            // Matches the attribute name exactly; an unknown name gives false.
            return type.Attributes.Any(a => a.Name == attributeName && a.Type == MAttrType.Inherited);
        }

        /// <summary>
        /// A numerator value is sent as its template and the server registers the counter when the
        /// change arrives (051 NumeratorChangeHandler); a number entered by hand keeps the deferred
        /// marker, which the server leaves alone. So every value goes out as the card holds it.
        /// </summary>
        public static DValue HandleNumeratorValue(IProjectionsRepository repository, INType type, IReadOnlyDictionary<string, DValue> values,
            string attributeName, DValue value, bool isDefaultValue = false)
        {
            return value;
        }

        /// <summary>
        /// Runs the plugins' pre-submit validation of the card; the validation starts on the UI
        /// thread and this (worker) thread waits for it.
        /// </summary>
        public static bool ValidateAttributesBeforeSubmit(IDialogService dialogService, ObjectCardViewModelBase objectCard, CancellationToken token)
        {
            Task<bool> task = null;
            // The task is assigned inside the UI-thread action and awaited after OnUiThread
            // returns. GetResult rethrows its exceptions, cancellation included, on this thread.
            dialogService.OnUiThread(() => task = objectCard.ValidateAttributesBeforeSubmitAsync(token));
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Cards that need no pre-submit validation pass at once; otherwise the validation runs
        /// in a long-process dialog and a cancelled run never allows the submit.
        /// </summary>
        public static bool ValidateIsSubmitAllowed(IViewModelContext viewModelContext, ObjectCardViewModelBase objectCard, string dialogTitle)
        {
            if (!objectCard.IsValidationBeforeSubmitRequired)
                return true;
            var submitAllowed = false;
            // The synchronous dialog returns after the action has run, so submitAllowed is read
            // only after it has been set; the title serves as both process info and name.
            viewModelContext.DialogService.ShowLongProcessDialogSync(dialogTitle, dialogTitle, string.Empty,
                token =>
                {
                    try
                    {
                        submitAllowed = ValidateAttributesBeforeSubmit(viewModelContext.DialogService, objectCard, token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation through the dialog's token refuses the submit instead of
                        // propagating.
                        submitAllowed = false;
                    }
                }, null, true);
            return submitAllowed;
        }

        /// <summary>
        /// Looks up objects of the card's type holding the same value of a unique attribute. Each
        /// clash is shown to the user, who may go on (okButtonCaption) or stop.
        /// </summary>
        public static bool VerifyAttributesUniqueness(IViewModelContext viewModelContext, ObjectCardViewModel objectCard, string okButtonCaption, CancellationToken token)
        {
            if (!objectCard.HasUniqueAttributes)
                return true;
            // Every card attribute is sent with its current value; ToDictionary throws if two view
            // models share one attribute.
            var attributes = objectCard.ViewModelCollection.ToDictionary(x => x.Attribute, x => x.Value);
            // Result blocks this thread until the service answers.
            var results = viewModelContext.Context.UniquenessCheckService.CheckUniquenessAsync(objectCard.Type, attributes, token).Result;
            // Each clash gets its own dialog in turn. The first refusal returns false at once, so
            // later clashes are never shown.
            foreach (var result in results.Results)
            {
                bool? dialogResult = null;
                var valueCheckingResult = new Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification.ValueCheckingResult(result.Attribute, result.Value, result.ObjectIds);
                var viewModel = new UniqueVerificationViewModel(valueCheckingResult, viewModelContext.Context.GetNavigationProvider(), objectCard.Type, true);
                // Shown through OnUiThread and read right after, as in
                // ValidateAttributesBeforeSubmit.
                viewModelContext.DialogService.OnUiThread(() =>
                    dialogResult = viewModelContext.DialogService.ShowDialog(viewModel, new DialogOptions(null, okButtonCaption, false)));
                // Closing or cancelling the dialog, which gives null or false, counts as stop.
                if (dialogResult != true)
                    return false;
            }
            // No clashes, or every clash accepted, lets the caller go on.
            return true;
        }
    }
}
