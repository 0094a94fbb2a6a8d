/*
 * Models one attached object for an object card's attachment list, keeping bindable copies of its
 * title, icon, type description, deletion, secrecy and state in step with the projections
 * repository. The constructor validates its dependencies, fills the fields through Update and then
 * subscribes the instance to repository changes. An object-change notification reruns the whole
 * Update, while a metadata notification recomputes only title, icon and type description.
 * Subclasses supply the icon, the type description and the properties dialog. Signing, annotation,
 * outdated and access values are computed on each read and only announced by Update.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.AnnotationsIndicator;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems
{
    internal abstract class AttachmentBase : PropertyChangedBase, IAttachment, IObjectItemModel, IStateItemModel, ISynchronizationStateModel, IStorageItemModel, IObjectsListener, IDispatchingListener, IListener<INMetadata>
    {
        private readonly IAttachmentsManager _attachmentsManager;
        protected readonly IProjectionsRepository _repository;
        protected readonly IDialogService _dialogService;
        private string _title;
        private string _typeDescription;
        protected ImageSource _icon;
        private bool _isDeleted;
        private bool _isInRecycleBin;
        private bool _isSelected;
        private bool _showOverlayIcon;
        private bool _isActualizeNeeded;
        private bool _isSecret;
        private ObjectState _state;
        private bool _isReadOnly;
        private bool _isVisible = true;

        /// <summary>
        /// Both hooks first run from Update inside the base constructor, before a subclass
        /// constructor body has run, so overrides may rely only on StorageItem, _repository,
        /// _dialogService and Title, which are set before that call.
        /// </summary>
        protected abstract ImageSource GetIcon();
        protected abstract string GetTypeDescription();
        public abstract void ShowProperties();

        public IObject StorageItem { get; protected set; }

        protected AttachmentBase(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService)
        {
            StorageItem = item ?? throw new ArgumentNullException(nameof(item));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            Type = item.Type;
            // Update runs while _attachmentsManager is still null, so an object that is hidden at
            // construction does not trigger OnAttachmentsVisibilityChanged; the null-conditional
            // call in IsVisible skips it.
            Update();
            _attachmentsManager = attachmentsManager;
            // Subscribing after Update means the fields are already filled before any notification
            // can arrive through these subscriptions; the first subscription is keyed to this
            // object's id only.
            _repository.Subscribe(new[] { StorageItem.Id }, this);
            _repository.Subscribe(this);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dialogService.UiThreadDispatcher; }
        }

        public ImageSource Icon
        {
            get
            {
                // OnIconRequested lets a subclass fill _icon lazily on first read; the base hook
                // does nothing, so the value set by Update is returned.
                OnIconRequested();
                return _icon;
            }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public string TypeDescription
        {
            get { return _typeDescription; }
            set
            {
                _typeDescription = value;
                NotifyOfPropertyChange(nameof(TypeDescription));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                _isDeleted = value;
                NotifyOfPropertyChange(nameof(IsDeleted));
            }
        }

        public bool IsInRecycleBin
        {
            get { return _isInRecycleBin; }
            set
            {
                _isInRecycleBin = value;
                NotifyOfPropertyChange(nameof(IsInRecycleBin));
            }
        }

        public bool IsOutdated
        {
            get
            {
                // Needs a non-null attachments manager for the container id. The container
                // object's relations are searched for the one pointing at this attachment, and
                // DRelation is compared with its default value to detect that none was found.
                var containerId = _attachmentsManager.AttachmentContainerId;
                var relation = _repository.GetObject(containerId).Relations.FirstOrDefault(x => x.TargetId == StorageItem.Id);
                if (relation.Equals(default(DRelation)))
                    return false;
                // Outdated only when the relation pins a version: relation VersionId T1 with a
                // current snapshot created at T2 gives true, while a default VersionId gives false
                // whatever the snapshot.
                return relation.VersionId != default(DateTime) && StorageItem.ActualFileSnapshot.Created != relation.VersionId;
            }
        }

        public bool IsForbidden
        {
            get { return AccessCalculator.IsForbidden(StorageItem.Source); }
        }

        public bool IsActualizeNeeded
        {
            get { return _isActualizeNeeded; }
            set
            {
                _isActualizeNeeded = value;
                NotifyOfPropertyChange(nameof(IsActualizeNeeded));
            }
        }

        public virtual bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Only a real change goes further, so repeated Update calls with the same
                // visibility do not notify the manager again; a hidden item is also deselected so
                // no invisible attachment stays selected.
                if (value == _isVisible)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
                _attachmentsManager?.OnAttachmentsVisibilityChanged();
                if (IsSelected && !IsVisible)
                    IsSelected = false;
            }
        }

        public virtual bool ShowOverlayIcon
        {
            get { return _showOverlayIcon; }
            set
            {
                _showOverlayIcon = value;
                NotifyOfPropertyChange(nameof(ShowOverlayIcon));
            }
        }

        public IAttachmentsManager AttachmentsManager
        {
            get { return _attachmentsManager; }
        }

        public AgreementProgress AgreementProgress
        {
            get { return SignatureProgressCalculator.CalculateProcess(StorageItem, _repository.CurrentPerson().Positions); }
        }

        public AnnotationIndicatorState AnnotationIndicatorState
        {
            get
            {
                // The remarks-folder type is looked up by name on every read; the indicator is
                // HasAnnotations when any direct child has that type id, otherwise None.
                var remarksFolder = _repository.GetType("doc_remarksFolder");
                if (!StorageItem.Children.Any(x => x.TypeId == remarksFolder.Id))
                    return AnnotationIndicatorState.None;
                return AnnotationIndicatorState.HasAnnotations;
            }
        }

        public SigningProgressKind SigningProgressKind
        {
            get { return SignatureProgressCalculator.GetProgressKind(StorageItem, _repository.CurrentPerson().Positions); }
        }

        public DateTime AttachedTime { get; set; }

        /// <summary>
        /// These members and the ones below through CanIncludeChildObjects return fixed null, false
        /// or default values, so attachment rows show no deletion details, child count, cut mark or
        /// synchronization state.
        /// </summary>
        public string DeleteUserName
        {
            get { return null; }
        }

        public IObjectTitleProvider DeleteSource
        {
            get { return null; }
        }

        public DateTime? DeleteDate
        {
            get { return null; }
        }

        public string DisplayChildrenCount
        {
            get { return null; }
        }

        public ImageSource FallIntoListViewIcon
        {
            get { return null; }
        }

        public INType Type { get; }

        public SynchronizationState SynchronizationState
        {
            get { return default(SynchronizationState); }
        }

        public bool IsCut
        {
            get { return false; }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool CanIncludeChildObjects
        {
            get { return false; }
        }

        public bool IsSecret
        {
            get { return _isSecret; }
            private set
            {
                _isSecret = value;
                NotifyOfPropertyChange(nameof(IsSecret));
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public ObjectState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public string CreatorDisplayName
        {
            get { return ListViewVersionCreatedItemConverter.Convert(StorageItem, _repository); }
        }

        protected void Update()
        {
            // Title is set first because subclass hooks may read it; FileAttachment, for example,
            // derives its icon and type name from the title.
            Title = GetTitle();
            Icon = GetIcon();
            TypeDescription = GetTypeDescription();
            IsDeleted = StorageItem.IsDeleted;
            IsInRecycleBin = StorageItem.IsInRecycleBin;
            // A deleted or recycled object is hidden, which through IsVisible also deselects it
            // and informs the manager when one is set.
            IsVisible = !IsDeleted && !IsInRecycleBin;
            IsSecret = StorageItem.SecretInfo.IsSecret;
            IsReadOnly = false;
            State = StorageItem.StateInfo.State;
            AttachedTime = StorageItem.Created;
            // These properties have no backing fields and are recomputed on read, so raising
            // change notifications here is what makes bindings fetch fresh values after a
            // repository change.
            NotifyOfPropertyChange(nameof(AgreementProgress));
            NotifyOfPropertyChange(nameof(SigningProgressKind));
            NotifyOfPropertyChange(nameof(IsOutdated));
            NotifyOfPropertyChange(nameof(IsForbidden));
        }

        public void Notify(System.Collections.Generic.IEnumerable<Guid> ids, NotificationType notificationType)
        {
            Update();
        }

        /// <summary>
        /// Deletion, visibility, secrecy and state keep their last values until an object
        /// notification arrives.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<INMetadata> e)
        {
            Title = GetTitle();
            Icon = GetIcon();
            TypeDescription = GetTypeDescription();
        }

        protected virtual string GetTitle()
        {
            return StorageItem.Title;
        }

        protected virtual void OnIconRequested()
        {
        }

        /// <summary>
        /// Identity is the object id, so two models of the same object are equal even when they are
        /// different AttachmentBase subclasses; a ShortcutAttachment never equals them because it
        /// is not an AttachmentBase.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AttachmentBase;
            return other != null && StorageItem.Id == other.StorageItem.Id;
        }

        public override int GetHashCode()
        {
            return StorageItem.Id.GetHashCode();
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
