/*
 * Presents a shortcut object as a task attachment, taking its display data from the object the
 * shortcut points to. The constructor checks its arguments and subscribes to changes of the
 * shortcut and of metadata. It then reads the target id from a shortcut attribute, wraps the
 * target in an ObjectAttachment and subscribes to the target as well. Update copies deletion,
 * recycle-bin and access visibility from the shortcut, and copies title, icon, secrecy and state
 * from the target. Every repository notification for either object, and every metadata change,
 * runs Update again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    /// <summary>
    /// Equality and hashing use only the shortcut's own Id, so two instances that wrap the same
    /// shortcut count as one attachment in sets and lists.
    /// </summary>
    internal class ShortcutAttachment: PropertyChangedBase, IAttachment, IObjectItemModel, IStateItemModel, ISynchronizationStateModel, IStorageItemModel, IObjectsListener, IListener<INMetadata>
    {
        private readonly IAttachmentsManager _attachmentsManager;
        private readonly IProjectionsRepository _repository;
        protected readonly IDialogService _dialogService;
        private string _title;
        private string _typeDescription;
        private ImageSource _icon;
        private bool _isDeleted;
        private bool _isInRecycleBin;
        private bool _isSelected;
        /// <summary>
        /// Wrapper for the target object; it stays null while the shortcut has no target attribute,
        /// and then every target-derived property keeps its default.
        /// </summary>
        private ObjectAttachment _realObjectAttachment;
        private bool _isSecret;
        private ObjectState _state;
        private bool _isReadOnly;
        private bool _isVisible = true;

        /// <summary>
        /// attachmentsManager is not checked for null; IsVisible tests it before use.
        /// </summary>
        public ShortcutAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (repository == null) throw new ArgumentNullException("repository");
            if (dialogService == null) throw new ArgumentNullException("dialogService");

            StorageItem = item;
            Type = item.Type;
            _attachmentsManager = attachmentsManager;
            _repository = repository;
            _dialogService = dialogService;
            
            // Subscriptions come before resolving the target, so a later change to the shortcut
            // can still find a target attribute that was missing here.
            _repository.Subscribe(new[] { StorageItem.Id }, (IObjectsListener)this);
            _repository.Subscribe((IListener<INMetadata>)this);

            CreatRealAttachmentObject();

            // Update must run after CreatRealAttachmentObject, because it fills target-derived
            // fields only when the wrapper exists.
            Update();
        }

        public IObject StorageItem { get; protected set; }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange("Icon");
            }
        }

        public string Title
        {
            get { return _title;}
            private set
            {
                _title = value;
                NotifyOfPropertyChange("Title");
            }
        }

        public string TypeDescription
        {
            get { return _typeDescription; }
            set
            {
                _typeDescription = value;
                NotifyOfPropertyChange("TypeDescription");
            }
        }

        public bool IsSelected
        {
            get{ return _isSelected;}
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }

        public bool IsDeleted
        {
            get{ return _isDeleted;}
            set
            {
                _isDeleted = value;
                NotifyOfPropertyChange("IsDeleted");
            }
        }

        public bool IsInRecycleBin
        {
            get{ return _isInRecycleBin;}
            set
            {
                _isInRecycleBin = value;
                NotifyOfPropertyChange("IsInRecycleBin");
            }
        }

        public bool IsOutdated
        {
            get { return false; }
        }

        public bool IsActualizeNeeded { get; set; }

        /// <summary>
        /// Setting the same value returns early, so the manager is told only about real visibility
        /// changes.
        /// </summary>
        public virtual bool IsVisible
        {
            get {return _isVisible;}
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange("IsVisible");
                
                if(_attachmentsManager != null)
                    _attachmentsManager.OnAttachmentsVisibilityChanged();

                // A hidden attachment cannot stay selected; hiding a selected item also raises
                // IsSelected.
                if (IsSelected && !IsVisible)
                    IsSelected = false;
            }
        }

        public bool IsSecret
        {
            get { return _isSecret;}
            private set
            {
                _isSecret = value;
                NotifyOfPropertyChange("IsSecret");
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly;}
            private set
            {
                _isReadOnly = value;
                NotifyOfPropertyChange("IsReadOnly");
            }
        }

        public ObjectState State
        {
            get
            {
                return _state;
            }
            private set
            {
                _state = value;
                NotifyOfPropertyChange("State");
            }
        }

        public virtual bool ShowOverlayIcon
        {
            get{ return true; }
        }

        public IAttachmentsManager AttachmentsManager
        {
            get
            {
                return _attachmentsManager;
            }
        }

        /// <summary>
        /// There is no backing field; the value is computed on each read from the target and the
        /// current person's positions, and Update raises its change notification by hand.
        /// </summary>
        public AgreementProgress AgreementProgress
        {
            get
            {
                if(_realObjectAttachment == null) return AgreementProgress.None;
                return
                SignatureProgressCalculator.CalculateProcess(_realObjectAttachment.StorageItem, _repository.CurrentPerson().Positions);
            }
        }

        public SigningProgressKind SigningProgressKind
        {
            get
            {
                if(_realObjectAttachment == null) return SigningProgressKind.None;
                return
                SignatureProgressCalculator.GetProgressKind(_realObjectAttachment.StorageItem, _repository.CurrentPerson().Positions);
            }
        }

        public DateTime AttachedTime { get; set; }
        public string DeleteUserName { get { return null; } }
        public IObjectTitleProvider DeleteSource { get { return null; } }
        public DateTime? DeleteDate { get { return null; } }
        public string DisplayChildrenCount { get { return null; } }
        public INType Type { get; }
        /// <summary>
        /// Shortcut attachments always report the Gray synchronization state.
        /// </summary>
        public SynchronizationState SynchronizationState => SynchronizationState.Gray;
        public bool IsCut { get { return false; } }
        public bool HasChildren { get { return false; } }
        public bool CanIncludeChildObjects { get { return false; } }

        /// <summary>
        /// Opens the properties of the target when it is resolved, otherwise those of the shortcut
        /// itself.
        /// </summary>
        public void ShowProperties()
        {
            var objectToShow = StorageItem;
            if (_realObjectAttachment != null)
                objectToShow = _realObjectAttachment.StorageItem;
            _dialogService.ShowObjectPropertiesDialog(objectToShow, true);
        }

        /// <summary>
        /// The repository calls this for the shortcut Id and, once resolved, for the target Id,
        /// because both were subscribed with this listener.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var notificationIds = ids.ToList();

            foreach (var id in notificationIds)
            {
                if (id == StorageItem.Id)
                {
                    // The object is fetched again, so the stored reference reflects the changed
                    // attributes and flags.
                    StorageItem = _repository.GetObject(StorageItem.Id);
                    // Resolving is retried only while no target is known; a target that is already
                    // resolved is never swapped for a new one.
                    if (_realObjectAttachment == null)
                        CreatRealAttachmentObject();
                    Update();
                }
                if (_realObjectAttachment != null && id == _realObjectAttachment.StorageItem.Id)
                { //для случая обновления inner аттачмента изменения свойств Shortcut не придут

                    Update();
                }
            }
        }

        /// <summary>
        /// Any metadata change refreshes the type description and the icon, because both depend on
        /// metadata.
        /// </summary>
        public void Notify(IEnumerable<INMetadata> e)
        {
            Update();
        }

        public override bool Equals(object obj)
        {
            var shortcutAttachment = obj as ShortcutAttachment;
            return shortcutAttachment != null && (StorageItem.Id == shortcutAttachment.StorageItem.Id);
        }

        public override int GetHashCode()
        {
            return StorageItem.Id.GetHashCode();
        }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Refreshes all bound properties; each setter raises its own change notification.
        /// </summary>
        private void Update()
        {
            TypeDescription = GetTypeDescription();
            IsDeleted = StorageItem.IsDeleted;
            IsInRecycleBin = StorageItem.IsInRecycleBin;
            // IsDeleted and IsInRecycleBin are assigned first because this line reads them back.
            // Example: a shortcut in the recycle bin gives IsVisible false, which also clears any
            // selection.
            IsVisible = !IsDeleted && !IsInRecycleBin && !AccessCalculator.IsForbidden(StorageItem.Source);
            // AttachedTime is the shortcut's creation time, not the target's.
            AttachedTime = StorageItem.Created;

            // Without a target, Title, Icon, IsSecret and State keep their previous values.
            if(_realObjectAttachment == null) return;

            Icon = GetIcon();
            Title = _realObjectAttachment.StorageItem.Title;
            // IsReadOnly is always false here, whatever the target's permissions are.
            IsReadOnly = false;
            IsSecret = _realObjectAttachment.StorageItem.SecretInfo.IsSecret;
            State = _realObjectAttachment.StorageItem.StateInfo.State;
            // These two properties are computed and have no setter, so they are announced
            // explicitly after the target data is refreshed.
            NotifyOfPropertyChange("AgreementProgress");
            NotifyOfPropertyChange("SigningProgressKind");
        }

        private string GetTypeDescription()
        {
            // A shortcut without a type yields a null description, not an exception.
            if (StorageItem.Type == null) return null;
            return StorageItem.Type.Title;
        }

        /// <summary>
        /// Prefers the target's type, so the icon shows what the shortcut leads to, and falls back
        /// to the shortcut's own type.
        /// </summary>
        private ImageSource GetIcon()
        {
            var stItem =  StorageItem;
            if(_realObjectAttachment != null)
                stItem = _realObjectAttachment.StorageItem;
            return TypeIconConverter.Convert(stItem.Type, _repository.GetMetadataVersion());
        }

        /// <summary>
        /// Returns silently when the shortcut has no target attribute, leaving the wrapper null for
        /// a later retry from Notify.
        /// </summary>
        private void CreatRealAttachmentObject()
        {
            DValue attribute;
            if (!StorageItem.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out attribute))
                return;

            // The attribute value is turned into text and parsed, so Guid.Parse throws
            // FormatException when that text is not a GUID.
            var objId = Guid.Parse(((object)attribute.Value).ToString());

            var realObject = _repository.GetObject(objId);
            _realObjectAttachment = new ObjectAttachment(realObject, _attachmentsManager, _repository, _dialogService);
            // The target is subscribed with the same listener, so its changes arrive in Notify and
            // refresh this shortcut's display.
            _repository.Subscribe(new[] { realObject.Id }, (IObjectsListener)this);
        }
    }
}
