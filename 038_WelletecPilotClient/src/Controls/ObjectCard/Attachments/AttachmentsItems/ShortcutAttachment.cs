/*
 * Models a shortcut attachment that points at another repository object and shows that object's
 * title, icon, secrecy, state and signing values. The target id is read from a string attribute of
 * the shortcut, and the target is wrapped in an inner ObjectAttachment. Visibility, deletion,
 * creation time and type description stay those of the shortcut itself. Until the target is
 * resolved, target-based values report None, false or their defaults; while no target is known,
 * each change to the shortcut retries resolution, and changes to either object trigger a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.AnnotationsIndicator;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems
{
    /// <summary>
    /// Implements the same interfaces as AttachmentBase without deriving from it, so list code sees
    /// it as an attachment while its values come from two objects.
    /// </summary>
    internal class ShortcutAttachment : PropertyChangedBase, IAttachment, IObjectItemModel, IStateItemModel, ISynchronizationStateModel, IStorageItemModel, IObjectsListener, IDispatchingListener, IListener<INMetadata>
    {
        private readonly IAttachmentsManager _attachmentsManager;
        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        protected readonly IDialogService _dialogService;
        private string _title;
        private string _typeDescription;
        private ImageSource _icon;
        private bool _isDeleted;
        private bool _isInRecycleBin;
        private bool _isSelected;
        /// <summary>
        /// Stays null until the shortcut attribute is found; every member that reads target data
        /// checks it first.
        /// </summary>
        private ObjectAttachment _realObjectAttachment;
        private bool _isSecret;
        private ObjectState _state;
        private bool _isReadOnly;
        private bool _isVisible = true;

        /// <summary>
        /// The repository is taken from the view model context and must not be null;
        /// attachmentsManager is not checked, and IsVisible tolerates it being null.
        /// </summary>
        public ShortcutAttachment(IObject item, IAttachmentsManager attachmentsManager, IViewModelContext viewModelContext, IDialogService dialogService)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (viewModelContext == null)
                throw new ArgumentNullException(nameof(viewModelContext));

            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            if (_repository == null)
                throw new ArgumentNullException("repository");

            StorageItem = item;
            Type = item.Type;
            _attachmentsManager = attachmentsManager;
            _dialogService = dialogService;
            // Subscriptions are made before the target is resolved, and CreatRealAttachmentObject
            // then adds the target's id; Update runs last so it sees the resolved target.
            _repository.Subscribe(new[] { StorageItem.Id }, this);
            _repository.Subscribe(this);
            CreatRealAttachmentObject();
            Update();
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dialogService.UiThreadDispatcher; }
        }

        public IObject StorageItem { get; protected set; }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        public string Title
        {
            get { return _title; }
            private set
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
            get { return false; }
        }

        /// <summary>
        /// A plain auto-property that, unlike the base class, raises no change notification.
        /// </summary>
        public bool IsActualizeNeeded { get; set; }

        public virtual bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
                _attachmentsManager?.OnAttachmentsVisibilityChanged();
                if (IsSelected && !IsVisible)
                    IsSelected = false;
            }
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

        public virtual bool ShowOverlayIcon
        {
            // Every shortcut reports the overlay icon.
            get { return true; }
        }

        public IAttachmentsManager AttachmentsManager
        {
            get { return _attachmentsManager; }
        }

        public AgreementProgress AgreementProgress
        {
            get
            {
                // Signing values are computed for the target, not the shortcut, using the current
                // person's positions; without a target they report None.
                if (_realObjectAttachment == null)
                    return AgreementProgress.None;
                return SignatureProgressCalculator.CalculateProcess(_realObjectAttachment.StorageItem, _repository.CurrentPerson().Positions);
            }
        }

        public AnnotationIndicatorState AnnotationIndicatorState
        {
            get
            {
                if (_realObjectAttachment == null)
                    return AnnotationIndicatorState.None;
                var remarksFolder = _repository.GetType("doc_remarksFolder");
                // The check reads the target's children.
                if (!_realObjectAttachment.StorageItem.Children.Any(x => x.TypeId == remarksFolder.Id))
                    return AnnotationIndicatorState.None;
                return AnnotationIndicatorState.HasAnnotations;
            }
        }

        public SigningProgressKind SigningProgressKind
        {
            get
            {
                if (_realObjectAttachment == null)
                    return SigningProgressKind.None;
                return SignatureProgressCalculator.GetProgressKind(_realObjectAttachment.StorageItem, _repository.CurrentPerson().Positions);
            }
        }

        public bool IsForbidden
        {
            get
            {
                // Access to the target decides IsForbidden, while the shortcut's own source access
                // is checked in Update for visibility.
                if (_realObjectAttachment == null)
                    return false;
                return AccessCalculator.IsForbidden(_realObjectAttachment.StorageItem.Source);
            }
        }

        public DateTime AttachedTime { get; set; }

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

        public string CreatorDisplayName
        {
            get { return ListViewVersionCreatedItemConverter.Convert(StorageItem, _repository); }
        }

        public void ShowProperties()
        {
            // Properties open for the target when it is resolved, otherwise for the shortcut
            // object itself.
            var target = StorageItem;
            if (_realObjectAttachment != null)
                target = _realObjectAttachment.StorageItem;
            _dialogService.ShowObjectPropertiesDialog(target, true);
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // The id batch is copied with ToList before looping; a batch holding both the shortcut
            // id and the target id runs Update twice, and an id matching neither is ignored.
            foreach (var id in ids.ToList())
            {
                // A change to the shortcut itself calls Update, so its own deletion or
                // recycle-bin change is refreshed here.
                if (id == StorageItem.Id && _realObjectAttachment == null)
                    CreatRealAttachmentObject();
                if (id == StorageItem.Id)
                    Update();
                if (_realObjectAttachment != null && id == _realObjectAttachment.StorageItem.Id)
                    Update();
            }
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            // A metadata change runs the full Update here, unlike AttachmentBase, which recomputes
            // only title, icon and type description.
            Update();
        }

        /// <summary>
        /// Equality uses the shortcut's own id, not the target's, so two shortcuts to the same
        /// target differ and a shortcut never equals an AttachmentBase.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ShortcutAttachment;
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

        private void Update()
        {
            // The first part always reflects the shortcut object; a shortcut whose own source is
            // forbidden is hidden even when the target is accessible.
            TypeDescription = GetTypeDescription();
            IsDeleted = StorageItem.IsDeleted;
            IsInRecycleBin = StorageItem.IsInRecycleBin;
            IsVisible = !IsDeleted && !IsInRecycleBin && !AccessCalculator.IsForbidden(StorageItem.Source);
            AttachedTime = StorageItem.Created;
            // Without a resolved target the method stops here, leaving Icon, Title, secrecy and
            // state at their previous values, which are null or default when the target was never
            // found.
            if (_realObjectAttachment == null)
                return;
            // Title and the target-based computed values come from the target; the three computed
            // properties are raised because they have no backing fields.
            Icon = GetIcon();
            Title = _realObjectAttachment.StorageItem.Title;
            IsReadOnly = false;
            IsSecret = _realObjectAttachment.StorageItem.SecretInfo.IsSecret;
            State = _realObjectAttachment.StorageItem.StateInfo.State;
            NotifyOfPropertyChange(nameof(AgreementProgress));
            NotifyOfPropertyChange(nameof(SigningProgressKind));
            NotifyOfPropertyChange(nameof(IsForbidden));
        }

        private string GetTypeDescription()
        {
            if (StorageItem.Type == null)
                return null;
            return StorageItem.Type.Title;
        }

        private ImageSource GetIcon()
        {
            // The icon comes from the target's type when resolved, else from the shortcut's own
            // type, converted with the current metadata version.
            var target = StorageItem;
            if (_realObjectAttachment != null)
                target = _realObjectAttachment.StorageItem;
            return TypeIconConverter.Convert(target.Type, _repository.GetMetadataVersion());
        }

        private void CreatRealAttachmentObject()
        {
            DValue value;
            // Returns without a target when the shortcut lacks this attribute, so a later Notify
            // for the shortcut can retry.
            if (!StorageItem.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out value))
                return;
            // The attribute value is turned into text and parsed as a Guid, which throws
            // FormatException when the text is not a Guid.
            var objectId = Guid.Parse(value.Value.ToString());
            var realObject = _repository.GetObject(objectId);
            // The inner ObjectAttachment makes its own repository subscriptions in its
            // constructor; this instance also subscribes to the target's id so target changes
            // reach Notify above.
            _realObjectAttachment = new ObjectAttachment(realObject, _attachmentsManager, _viewModelContext, _dialogService);
            _repository.Subscribe(new[] { realObject.Id }, this);
        }
    }
}
