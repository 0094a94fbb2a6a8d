/*
 * A dialog view model for editing an existing object's attribute card and, optionally, previewing
 * and changing its document. The constructor builds the card, which is read-only without a current
 * person, without Edit access, or while the object is incoming, and then starts an asynchronous
 * load of the first supported file. When that load completes, setting DocumentInfo rebuilds the
 * preview. It wires annotation and signature view models and chooses barcode and graphic-layer
 * factories by whether a new document was loaded. Rotation, barcode moves and graphic-layer edits
 * set change flags that feed the save command. Save sends every change through one modifier and
 * applies it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using ClientResources = Welletec.Pilot.Client.Properties.Resources;

namespace Welletec.Pilot.Client.ObjectCard
{
    public class ObjectEditDialogViewModel : ObjectDialogViewModel
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly DelegateCommand _saveCommand;
        /// <summary>
        /// Pending file load started by LoadDocument and cancelled in Dispose; it stays null when
        /// there is no supported file or preview is disabled.
        /// </summary>
        private IFileLoadOperation _operation;
        /// <summary>
        /// The file being previewed; the load-completion callback reads it again for its name and
        /// timestamps.
        /// </summary>
        private INFile _displayedFile;
        /// <summary>
        /// Stops DocumentInfo, which can be set many times, from subscribing to ValuesChanged more
        /// than once; Dispose also checks it before unsubscribing.
        /// </summary>
        private bool _wasSubscribe;
        private string _reason;
        private IBarcodeLabelsFactory _barcodeLabelsFactory;
        private IGraphicLayerFactory _graphicLayerFactory;
        private readonly ISelectionService _selectionService;
        /// <summary>
        /// Set by the edit barcode factory's BarcodeLabelsMoved event; SaveCore uses it in its
        /// nothing-changed test and to decide whether to apply the barcode modifier.
        /// </summary>
        private bool _barcodeLabelsChanged;
        /// <summary>
        /// Set by the edit graphic-layer factory's change event and used by SaveCore in the same
        /// way as the barcode flag.
        /// </summary>
        private bool _graphicLayerChanged;

        public ObjectEditDialogViewModel(IObject editedObject, INType objectType, IViewModelContext viewModelContext, ISelectionService selectionService)
            : base(objectType, viewModelContext, new AccessChecker(viewModelContext.Context.GetRepository(),
                viewModelContext.DialogService.UiThreadDispatcher, editedObject))
        {
            _viewModelContext = viewModelContext;
            _selectionService = selectionService;
            Obj = editedObject;
            DisplayName = ClientResources.ObjectDialogViewTitleEdit;
            // CanSave is evaluated again only when RaiseCanExecuteChanged is called, so each
            // handler that changes save-relevant state calls it.
            _saveCommand = new DelegateCommand(Save, CanSave);
            var repository = viewModelContext.Context.GetRepository();
            var person = repository.CurrentPerson();
            var access = editedObject.CalcAccess(repository);
            // Any single condition forces read-only; for example, a missing current person gives a
            // read-only card even when the access flags include Edit.
            var isReadOnly = person == null ||
                             !access.HasFlag(AccessLevel.Edit) ||
                             editedObject.SynchronizationState == SynchronizationState.Incoming;

            // The card is created before LoadDocument, so the card values exist by the time the
            // preview is built from the completed load.
            _objectCardViewModel.CreateCard(objectType, editedObject.Id, editedObject, editedObject.Parent, isReadOnly);
            LoadDocument();

            if (objectType.IsEcmDocument())
            {
                // Only ECM document types get the file list view model; for other types it stays
                // as the base class left it.
                _documentFilesViewModel = new DocumentFilesViewModelBase(editedObject, viewModelContext);
            }
        }

        private void LoadDocument()
        {
            // If several files are supported, only the first one is previewed.
            _displayedFile = Obj.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.IsSupportedDocument());
            // Returning here leaves HasDocumentPreview false and _operation null.
            if (_displayedFile == null || !CanShowPreview())
                return;

            HasDocumentPreview = true;
            var operationFactory = _context.GetFileLoadOperationFactory();
            _operation = operationFactory.Create(_displayedFile);
            // Subscribing before Start means a completion raised during Start is still handled.
            _operation.Completed += OnFileLoadOperationCompleted;
            _operation.Start();
        }

        public override System.Windows.Input.ICommand DefaultSaveCommand => SaveCommand;

        protected internal override DocumentInfo DocumentInfo
        {
            get => _documentInfo;

            set
            {
                // The value is stored before the unloaded check, so the getter returns it even
                // when the preview is no longer rebuilt.
                _documentInfo = value;
                if (_unloaded)
                    return;

                // Detaches this view model from the previous preview model before it is replaced,
                // so the old model no longer raises rotation or signed/barcode events here.
                if (_documentPreviewModel != null)
                {
                    _documentPreviewModel.DocumentRotatedEventHandler -= RotatedEventHandler;
                    _documentPreviewModel.DocumentIsSignedOrHasBarcode -= DocumentPreviewModelOnDocumentIsSignedOrHasBarcode;
                }

                // A newly loaded file is shown in create mode; the object's stored file is shown
                // in edit mode.
                var viewerType = _isNewDocumentLoaded
                    ? XpsRenderType.PilotIceCreateMode
                    : XpsRenderType.PilotIceEditMode;

                var annotationProxy = new AnnotationProxy(
                    _context.GetRepository(), _dialogService.UiThreadDispatcher, Obj.Id, _viewModelContext, _accessChecker);

                _documentPreviewModel = _documentObserver.DocumentChanged(
                    _documentInfo.Name,
                    annotationProxy,
                    new PilotHostApp(viewerType, _dialogService.UiThreadDispatcher),
                    _accessChecker,
                    new DefaultHandlerReciever(),
                    new DefaultLongProcessDialogManager(),
                    new EmptySdkRenderCommandsExtender(),
                    _context.GetRepository(), _context.GetExtensionsService(), _dialogService);

                // The previous document context is disposed before a new one is built from the new
                // DocumentInfo.
                _documentContext?.Dispose();

                var documentAnnotationViewModel = new EditModeAnnotationViewModel(Obj, _accessChecker,
                    _dialogService.UiThreadDispatcher, _context.GetRepository(), annotationProxy);
                _documentPreviewModel.AnnotationViewModel = documentAnnotationViewModel;

                _documentContext = _documentInfo.ToDocumentContext();
                // A new document gets a create-mode signature view model. The stored document gets
                // an edit-mode one that is given the object and the card's read-only state.
                if (_isNewDocumentLoaded)
                {
                    _documentPreviewModel.SignatureViewModel = new CreateModeSignatureViewModel(
                        _documentContext,
                        _accessChecker,
                        documentAnnotationViewModel,
                        _context.GetExtensionsService(),
                        _dialogService,
                        _context.GetRepository());
                }
                else
                {
                    _documentPreviewModel.SignatureViewModel = new EditModeSignatureViewModel(
                        Obj,
                        _objectCardViewModel.IsReadOnly,
                        _documentContext,
                        _accessChecker,
                        documentAnnotationViewModel,
                        _context.GetExtensionsService(),
                        _dialogService,
                        _context.GetRepository());
                }
                _documentPreviewModel.DocumentRotatedEventHandler += RotatedEventHandler;
                _documentPreviewModel.PropertyChanged += DocumentPreviewModel_PropertyChanged;

                var xpsLabelsConfiguration = _objectType?.GetXpsLabelsConfiguration();
                // The signed/barcode warning handler is attached only when the type's label
                // configuration has a barcode or text labels.
                if (xpsLabelsConfiguration != null)
                {
                    if ((xpsLabelsConfiguration.HasBarcode || xpsLabelsConfiguration.HasTextLabels))
                    {
                        _documentPreviewModel.DocumentIsSignedOrHasBarcode += DocumentPreviewModelOnDocumentIsSignedOrHasBarcode;
                    }
                }

                if (_isNewDocumentLoaded)
                {
                    // Card edits regenerate the labels only for an unsigned new document; a signed
                    // one keeps its labels.
                    if (!_wasSubscribe && !_documentPreviewModel.SignatureViewModel.IsSigned)
                    {
                        _objectCardViewModel.ValuesChanged += ObjectCardViewModelOnValuesChanged;
                        _wasSubscribe = true;
                    }

                    _graphicLayerFactory = new PilotCreateGraphicLayerFactory();
                    // The create factory gets a snapshot of the card values taken now; later card
                    // edits reach the labels through ObjectCardViewModelOnValuesChanged.
                    _barcodeLabelsFactory = new PilotCreateBarcodeLabelsFactory(
                        _objectType,
                        _objectCardViewModel.Values.ToDictionary(_ => _.Key, v => v.Value.DValue),
                        _documentLink,
                        null,
                        _dialogService.UiThreadDispatcher,
                        _context);
                }
                else
                {
                    // An existing document gets edit factories over the stored object. Their
                    // modifiers report moves and graphic changes, which set the flags that
                    // SaveCore checks.
                    _barcodeLabelsFactory = new PilotEditBarcodeLabelsFactory(new DocumentObject(Obj, true),
                            _context, _dialogService.UiThreadDispatcher);
                    _barcodeLabelsFactory.GetModifier().BarcodeLabelsMoved += WasMovedBarcodeLabels;

                    _graphicLayerFactory = new PilotEditGraphicLayerFactory(new DocumentObject(Obj, true),
                        _context, _dialogService.UiThreadDispatcher);
                    _graphicLayerFactory.GetModifier().WasChangedGraphicLayersElement += WasChangedGraphicLayer;
                }

                // The preview is shown with the new context before the factories are handed to it.
                _documentPreviewModel.Show(_documentContext);
                _documentPreviewModel.SetFactories(null, null, barcodeLabelsFactory: _barcodeLabelsFactory, graphicLayerFactory: _graphicLayerFactory, DisplayName);

                NotifyOfPropertyChange(nameof(DocumentInfo));
                // Save availability can depend on the newly loaded document, so it is evaluated
                // again.
                _saveCommand.RaiseCanExecuteChanged();
            }
        }

        private void DocumentPreviewModelOnDocumentIsSignedOrHasBarcode(object sender, EventArgs eventArgs)
        {
            _dialogService.ShowWarning(ClientResources.BarcodeErrorWhenDocumentIsSigned, ClientResources.BarcodAndTextLabelsAdding);
        }

        private void WasMovedBarcodeLabels(object sender, EventArgs e)
        {
            _barcodeLabelsChanged = true;
            _saveCommand.RaiseCanExecuteChanged();
        }

        private void WasChangedGraphicLayer(object sender, EventArgs e)
        {
            _graphicLayerChanged = true;
            _saveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Rebuilds the barcode factory from the current card values and the preview's barcode
        /// content; it does nothing before a preview exists.
        /// </summary>
        private void ObjectCardViewModelOnValuesChanged(object sender, EventArgs e)
        {
            if (_documentPreviewModel == null) return;

            _barcodeLabelsFactory = UpdateDocumentPreviewGraphicLayerLabels(
                _context,
                _dialogService.UiThreadDispatcher, 
                _documentPreviewModel, 
                _documentLink, 
                DisplayName, 
                _objectType,
                _objectCardViewModel,
                _documentPreviewModel.BarcodeLabelsContent,
                this);
        }

        public IObject Obj { get; set; }

        public System.Windows.Input.ICommand SaveCommand => _saveCommand;

        public bool HasDocumentPreview { get; private set; }

        public string Reason
        {
            get => _reason;
            set { _reason = value; NotifyOfPropertyChange(nameof(Reason)); }
        }

        protected override void Dispose(bool isDisposed)
        {
            if (_wasSubscribe)
            {
                _objectCardViewModel.ValuesChanged -= ObjectCardViewModelOnValuesChanged;
            }

            if (_barcodeLabelsChanged)
            {
                _barcodeLabelsFactory.GetModifier().BarcodeLabelsMoved -= WasMovedBarcodeLabels;
            }

            if (_graphicLayerChanged)
            {
                _graphicLayerFactory.GetModifier().WasChangedGraphicLayersElement -= WasChangedGraphicLayer;
            }

            // Cancels a file load that may still be pending when the dialog closes.
            _operation?.Cancel();
        }

        protected override void OpenFile()
        {
            // The barcode content is stamped with the object id and the current time before the
            // base class opens the file.
            SetDocumentBarcodeContent(Obj.Id, DateTime.Now);
            base.OpenFile();
            // Read after the base call, so the reason field follows whatever load state that call
            // set.
            IsReasonVisible = _isNewDocumentLoaded;
        }

        protected override bool CanEditFile()
        {
            var access = Obj.CalcAccess(_repository);
            // All EditFiles bits are required here, while CanSave also accepts plain Edit.
            return (access & AccessLevel.EditFiles) == AccessLevel.EditFiles;
        }

        protected override void FilePathChanged(object sender, ObjectDialogFileChangeEventArgs args)
        {
            SetDocumentBarcodeContent(Obj.Id, DateTime.Now);
            SetFilePath(args.Path);
        }

        private void OnFileLoadOperationCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation = (IFileLoadOperation) sender;
            // Unsubscribes at once, because the operation completes only once.
            operation.Completed -= OnFileLoadOperationCompleted;
            // The result is handled on the UI thread; a failed or cancelled load is ignored and
            // leaves DocumentInfo unchanged.
            _dialogService.OnUiThreadAsync(() =>
            {
                if (!operation.IsCompletedSuccessfully()) return;
                // Setting DocumentInfo runs the setter, which builds the whole preview for this
                // stream.
                DocumentInfo = new DocumentInfo(_displayedFile.Name, e.GetStream, _displayedFile.Created, _displayedFile.Accessed, _displayedFile.Modified);
            });
        }

        private void Save()
        {
            // Validation uses the edit-dialog title, and saving goes ahead only if the submit is
            // allowed.
            if (ValidateIsSubmitAllowed(_viewModelContext, ObjectCardViewModel, ClientResources.ObjectDialogViewTitleEdit))
                SaveCore();
        }

        private void SaveCore()
        {
            // When the card, rotation, labels, graphic layer and file are all unchanged, the
            // dialog closes without creating a modifier.
            if (!ObjectCardViewModel.IsDataChanged && !ObjectCardViewModel.IsCardUpdated && !_isRotated && !_barcodeLabelsChanged && !_graphicLayerChanged && !_isNewDocumentLoaded)
            {
                CloseView(true);
                return;
            }

            // All changes are collected on one builder for this object, so they are applied
            // together by the single Apply call below.
            IModifier modifier = _context.GetRepository().NewModifier();
            IObjectChangeBuilder builder = modifier.EditObject(Obj.Id);

            ModifyObjectAttributesValues(
                _context.GetRepository(), _objectType,
                modifier, builder, _objectCardViewModel.Values, Obj);

            if (_isNewDocumentLoaded)
            {
                // A new file creates a snapshot carrying the user's reason, and the import manager
                // then adds the document, its signed state and barcode content to the same
                // builder.
                builder.CreateSnapshot(Reason);
                new XpsImportManager(_dialogService.UiThreadDispatcher, _context)
                    .Process(
                        DocumentInfo,
                        builder,
                        _context.GetFileStorage(),
                        _documentPreviewModel.SignatureViewModel.IsSigned,
                        _documentPreviewModel.BarcodeLabelsContent,
                        _context.GetRepository(),
                        modifier);
            }
            else if (DocumentInfo != null && _isRotated)
            {
                // Without a new file, a rotated document replaces the stored file under the same
                // name.
                builder.AddOrReplaceFile(DocumentInfo, DocumentInfo.Name, _context.GetFileStorage());
            }

            if (_barcodeLabelsFactory != null && _barcodeLabelsChanged)
            {
                _barcodeLabelsFactory.GetModifier().Apply(builder);
            }

            if (_graphicLayerFactory != null && _graphicLayerChanged)
            {
                _graphicLayerFactory.GetModifier().Apply(builder);
            }
            // The object is selected before the changes are applied.
            _selectionService.SelectObject(Obj.Id);
            // Apply is skipped when nothing was recorded. For example, a card marked updated whose
            // values all equal the stored ones still closes the dialog without applying.
            if (modifier.AnyChanges())
            {
                modifier.Apply();
            }
            CloseView(true);
        }

        /// <summary>
        /// Writes card values into a builder and adds only real differences. The full value
        /// dictionary is built first, so numerator handling for one attribute can see the others.
        /// Inherited attributes are skipped. A value is set only when the object lacks the
        /// attribute or it differs; stored 5 and card 5 yield no SetAttribute. For link attributes,
        /// every existing LinkedTo relation with that attribute name is removed and one is added
        /// per target id.
        /// </summary>
        public static void ModifyObjectAttributesValues(IProjectionsRepository repository, INType objectType, IModifier modifier, IObjectChangeBuilder builder, IReadOnlyDictionary<string, ObjectCardAttributeValue> attributesValues, IObject sourceObject)
        {
            var values = attributesValues
                .ToDictionary(x => x.Key, x => x.Value.DValue);

            foreach (var pair in attributesValues)
            {
                if (IsInheritedAttribute(objectType, pair.Key))
                    continue;

                var value = HandleNumeratorValue(repository, objectType, values, pair.Key, pair.Value.DValue, false);
                if (!sourceObject.Attributes.TryGetValue(pair.Key, out var sourceAttrValue) || !Equals(value, sourceAttrValue))
                {
                    builder.SetAttribute(pair.Key, value);
                }

                if (!pair.Value.IsCreateLink)
                    continue;

                // ToList takes the matching relations before any removal is queued on the builder.
                foreach (var relation in sourceObject.Relations.Where(r => r.Type == RelationType.LinkedTo).ToList().Where(r => r.Name == pair.Key))
                {
                    builder.RemoveRelationById(relation.Id);
                }

                foreach (var id in pair.Value.TargetIds)
                {
                    // New relations go through the modifier, starting from the builder's object
                    // id, while removals go through the builder.
                    modifier.AddRelation(builder.Id, id, RelationType.LinkedTo, pair.Key);
                }
            }
        }

        private bool CanSave()
        {
            var access = Obj.CalcAccess(_repository);
            // Either Edit or EditFiles access is enough here; for example, EditFiles alone still
            // allows saving when CanApplyChanges is true.
            return CanApplyChanges() && (access & (AccessLevel.EditFiles | AccessLevel.Edit)) != 0;
        }

        protected override void OnIsValidInputChanged()
        {
            base.OnIsValidInputChanged();
            // A change in input validity can change CanApplyChanges, so the save command is
            // evaluated again.
            _saveCommand.RaiseCanExecuteChanged();
        }

        protected override void RotatedEventHandler(object sender, DocumentRotatedEventArgs documentRotatedEventArgs)
        {
            base.RotatedEventHandler(sender, documentRotatedEventArgs);
            // Rotation sets the base rotated state that SaveCore checks, so the save command is
            // evaluated again.
            _saveCommand.RaiseCanExecuteChanged();
        }

        protected override Guid GetCurrentObjectId() => Obj.Id;
    }

    /// <summary>
    /// Behaves like the edit dialog, but CanShowPreview is false, so LoadDocument returns before
    /// any file load starts and HasDocumentPreview stays false.
    /// </summary>
    public class ObjectEditDialogViewModelWithoutPreview : ObjectEditDialogViewModel
    {
        public ObjectEditDialogViewModelWithoutPreview( IObject editedObject, INType objectType, IViewModelContext viewModelContext, ISelectionService selectionService)
            : base(editedObject, objectType, viewModelContext, selectionService)
        {
        }

        protected override bool CanShowPreview()
        {
            return false;
        }
    }
}
