/*
 * Backs the dialog that creates a new object under a given parent, optionally as a secret object.
 * The constructor generates the new object's id and fills the card; both create commands run
 * RunCreateObject, which executes Create inside a cancellable long-process dialog. Create
 * validates the attributes and checks uniqueness. Then, on the UI thread, it builds one modifier
 * with attributes, relations, files and imported XPS content and applies it; afterwards template
 * files are downloaded, numerator verification is awaited and a file is made from the template.
 * The dialog closes only when the object was applied. A subclass switches off the preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Dialogs.ObjectCardDialog;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.XpsRender.Signatures;
using Microsoft.Practices.Prism.Commands;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using INumeratorsAppliedVerificationService = Welletec.Pilot.ProjectionsRepository.INumeratorsAppliedVerificationService;

namespace Welletec.Pilot.Client.ObjectCard
{
    public class ObjectCreateDialogViewModel : ObjectDialogViewModel
    {
        private readonly IObject _parent;
        /// <summary>
        /// Generated once per dialog and shared by the card, barcode, document files object,
        /// created object, selection and numerator verification, so all of them refer to the same
        /// new object.
        /// </summary>
        private readonly Guid _currentObjectId;
        private readonly IViewModelContext _viewModelContext;
        private readonly ISelectionService _selectionService;
        private readonly INumeratorsAppliedVerificationService _numeratorsVerificationService;
        protected string _filename;

        private readonly DelegateCommand _createCommand;
        private readonly DelegateCommand _createAsSecretCommand;
        private bool _canCreateSecretObject;
        private readonly TemplateFilesCreator _templateFilesCreator;
        /// <summary>
        /// Set on the UI thread only after the modifier is applied, and read once the long-process
        /// dialog returns to decide whether to close.
        /// </summary>
        private bool _successfullyCreated;

        public ObjectCreateDialogViewModel(
            INType objectType, 
            Guid parentObjectId,
            IReadOnlyDictionary<string, DValue> initAttributes, 
            IViewModelContext viewModelContext,
            ISelectionService selectionService)
            : base(objectType, viewModelContext, new PredefinedAccessChecker(false))
        {
            _viewModelContext = viewModelContext;
            _selectionService = selectionService;
            _numeratorsVerificationService = viewModelContext.Context.NumeratorsAppliedVerificationService;
            DisplayName = Resources.ObjectDialogViewTitleCreate;
            // Both commands share CanApplyChanges, and OnIsValidInputChanged refreshes both when
            // input validity changes.
            _createCommand = new DelegateCommand(() => RunCreateObject(false), CanApplyChanges);
            _createAsSecretCommand = new DelegateCommand(() => RunCreateObject(true), CanApplyChanges);
            _parent = _repository.GetObject(parentObjectId);
            // Secret creation is offered only when the parent is not secret itself.
            CanCreateSecretObject = !_parent.SecretInfo.IsSecret;

            _currentObjectId = Guid.NewGuid();
            _objectCardViewModel.CreateCard(objectType, _currentObjectId, null, _parent, initAttributes, false);
            _objectCardViewModel.ValuesChanged += ObjectCardViewModelOnValuesChanged;
            IsReasonVisible = false;
            SetDocumentBarcodeContent(_currentObjectId, DateTime.Now);

            // DocumentFilesViewModel is passed as a delegate, so the creator reads it when used;
            // the second constructor assigns the files view model only after this constructor has
            // run.
            _templateFilesCreator = new TemplateFilesCreator(_context, objectType, () => DocumentFilesViewModel, _parent);
        }

        public ObjectCreateDialogViewModel(
            INType objectType,
            Guid parentObjectId,
            IReadOnlyDictionary<string, DValue> initAttributes,
            IViewModelContext viewModelContext,
            ISelectionService selectionService,
            IObject template, 
            string filename)
            : this(objectType, parentObjectId, initAttributes, viewModelContext, selectionService)
        {
            _filename = filename;
            // Only ECM document types get a files view model; its object uses the new id and,
            // given a template, starts from the template's source.
            if (objectType.IsEcmDocument())
            {
                var @object = new PObject(_currentObjectId, _context.GetRepository(), _dialogService.UiThreadDispatcher);
                if (template != null)
                    @object.Init(template.Source, true);
                _documentFilesViewModel = new CreateDocumentFilesViewModel(@object, viewModelContext);
                _documentFilesViewModel.Children.CollectionChanged += ChildrenOnCollectionChanged;
                // The open-after-creation option is shown only for exactly one file (hidden with
                // none or with two), and the CollectionChanged handler keeps it current.
                IsOpenFileAfterCreationVisible = DocumentFilesViewModel.Children.Count == 1;
            }
        }

        private void ChildrenOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            IsOpenFileAfterCreationVisible = DocumentFilesViewModel.Children.Count == 1;
        }

        private void ObjectCardViewModelOnValuesChanged(object sender, EventArgs eventArgs)
        {
            // Labels are left untouched once the preview is signed, and there is nothing to update
            // without a preview.
            if (_documentPreviewModel == null || _documentPreviewModel.SignatureViewModel.IsSigned)
                return;
            UpdateDocumentPreviewGraphicLayerLabels(_context, _dialogService.UiThreadDispatcher, _documentPreviewModel, _documentLink, DisplayName, _objectType, _objectCardViewModel, _documentPreviewModel.BarcodeLabelsContent, this);
        }

        public ICommand CreateCommand => _createCommand;
        public ICommand CreateAsSecretCommand => _createAsSecretCommand;

        public override ICommand DefaultSaveCommand => CreateCommand;

        public bool CanCreateSecretObject
        {
            get { return _canCreateSecretObject; }
            private set
            {
                _canCreateSecretObject = value;
                NotifyOfPropertyChange("CanCreateSecretObject");
            }
        }

        public void RunCreateObject(bool isSecret)
        {
            _dialogService.ShowLongProcessDialogSync(Resources.ObjectDialogViewTitleCreate,
                Resources.ObjectDialogViewTitleCreate,
                string.Empty,
                token =>
                {
                    // Cancellation is swallowed so the dialog ends quietly; if it happens before
                    // Apply the flag stays false and the dialog remains open, while cancelling
                    // during template work after Apply still closes it.
                    try
                    {
                        Create(isSecret, token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }, null, true);
            if (_successfullyCreated)
            {
                CloseView(true);
            }
        }

        private void Create(bool isSecret, CancellationToken token)
        {
            // The template file step runs only when validation and uniqueness checks passed.
            if (CreateObjectInternal(isSecret, token))
            {
                CreateTemplateFile(token);
            }
        }

        private bool CreateObjectInternal(bool isSecret, CancellationToken token)
        {
            if (!ValidateAttributesBeforeSubmit(_dialogService, ObjectCardViewModel, token))
                return false;
            if (!VerifyAttributesUniqueness(_viewModelContext, ObjectCardViewModel, Resources.CreateAnyway, token))
                return false;

            // All repository changes are queued on one modifier on the UI thread and committed
            // together by Apply.
            _dialogService.OnUiThread(() =>
            {
                var modifier = _context.GetRepository().NewModifier();
                var builder = modifier.CreateObject(_currentObjectId, _parent.Id, _objectType.Id);
                SetObjectAttributesValues(_context.GetRepository(), _objectType, modifier, builder, _objectCardViewModel.Values);
                if (isSecret)
                    builder.MakeSelfSecret();
                if (!string.IsNullOrEmpty(_filename))
                    builder.AddFile(new DocumentInfo(_filename), _context.GetFileStorage());
                // The XPS import receives whether the preview is signed and its barcode labels,
                // both read from the preview model.
                if (DocumentInfo != null)
                    new XpsImportManager(_dialogService.UiThreadDispatcher, _context)
                        .Process(DocumentInfo, builder, _context.GetFileStorage(),
                            _documentPreviewModel.SignatureViewModel != null && _documentPreviewModel.SignatureViewModel.IsSigned,
                            _documentPreviewModel.BarcodeLabelsContent,
                            _context.GetRepository(), modifier);
                modifier.Apply();
                // Selection and the success flag come after Apply, so they only reflect an object
                // that was committed.
                _selectionService.SelectObject(_currentObjectId);
                _successfullyCreated = true;
            });

            return true;
        }

        /// <summary>
        /// Copies all raw values first so numerator handling sees every attribute, including ones
        /// skipped below; annotation and inherited attributes are not set, and each attribute
        /// marked IsCreateLink also gets an AttributeValue relation, named after it, to every
        /// target id.
        /// </summary>
        public static void SetObjectAttributesValues(IProjectionsRepository repository, INType objectType, IModifier modifier,
            IObjectChangeBuilder builder, IReadOnlyDictionary<string, ObjectCardAttributeValue> attributesValues)
        {
            var values = attributesValues.ToDictionary(x => x.Key, x => x.Value.DValue);
            foreach (var pair in attributesValues)
            {
                var name = pair.Key;
                if (name == "annotation" || IsInheritedAttribute(objectType, pair.Key))
                    continue;

                var value = HandleNumeratorValue(repository, objectType, values, name, pair.Value.DValue, false);
                builder.SetAttribute(name, value);

                if (pair.Value.IsCreateLink)
                {
                    foreach (var targetId in pair.Value.TargetIds)
                    {
                        modifier.AddRelation(builder.Id, targetId, RelationType.AttributeValue, name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when the type has no template files or their download fails. VerifyAsync
        /// is started on the UI thread and awaited here with the token, so cancelling throws
        /// OperationCanceledException to RunCreateObject; this relies on OnUiThread having assigned
        /// task before returning.
        /// </summary>
        private void CreateTemplateFile(CancellationToken token)
        {
            if (!_templateFilesCreator.IsTemplateFilesExist())
                return;

            if (!_templateFilesCreator.DownloadTemplateFiles(token))
                return;

            Task<bool> task = null;
            _dialogService.OnUiThread(() => task = _numeratorsVerificationService.VerifyAsync(_currentObjectId, token));
            task.Wait(token);
            _dialogService.OnUiThread(Verified);
        }

        private void Verified()
        {
            // Despite its name, parent is the newly created object, fetched again after Apply.
            var parent = _viewModelContext.Context.GetRepository().GetObject(_currentObjectId);
            if (DocumentFilesViewModel == null) //значит не .ecmd
            {
                return;
            }
            var id = _templateFilesCreator.CreateFileFromTemplate(parent, _viewModelContext, DocumentFilesViewModel.Children);
            // The new file is opened only when the option was visible, meaning a single file, and
            // the user checked it.
            if (IsOpenFileAfterCreationVisible && IsOpenFileAfterCreation)
            {
                _viewModelContext.PilotStorage.OpenEcmSourceFile(parent.Source, id);
            }
        }

        /// <summary>
        /// Mounts the storage item for viewing when it is not yet mounted, then returns the
        /// PathExists task for the file id.
        /// </summary>
        protected virtual Task<string> GetFilePathAsync(DocumentFileNodeViewModel file)
        {
            if (!file.IsMounted())
                _viewModelContext.PilotStorage.Mount(file.StorageItem.Id, MountTarget.View, new List<Guid>(), DateTime.MinValue);
            return _viewModelContext.PilotStorage.PathExists(file.Id);
        }

        protected override void OnIsValidInputChanged()
        {
            base.OnIsValidInputChanged();
            _createCommand.RaiseCanExecuteChanged();
            _createAsSecretCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The base class gets the not-yet-created object's id through this override.
        /// </summary>
        protected override Guid GetCurrentObjectId() => _currentObjectId;

        protected override bool CanEditFile()
        {
            return true;
        }
    }

    /// <summary>
    /// Same creation flow with the preview turned off; its filename constructor only stores the
    /// name and does not build a document files view model.
    /// </summary>
    public class ObjectCreateDialogViewModelWithoutPreview : ObjectCreateDialogViewModel
    {
        public ObjectCreateDialogViewModelWithoutPreview(INType objectType, Guid parentObjectId,
            IReadOnlyDictionary<string, DValue> initAttributes, IViewModelContext viewModelContext,
            ISelectionService selectionService)
            : base(objectType, parentObjectId, initAttributes, viewModelContext, selectionService)
        {
        }

        public ObjectCreateDialogViewModelWithoutPreview(INType objectType, Guid parentObjectId,
            IReadOnlyDictionary<string, DValue> initAttributes, IViewModelContext viewModelContext,
            ISelectionService selectionService, string filename)
            : this(objectType, parentObjectId, initAttributes, viewModelContext, selectionService)
        {
            _filename = filename;
        }

        protected override bool CanShowPreview()
        {
            return false;
        }
    }


}
