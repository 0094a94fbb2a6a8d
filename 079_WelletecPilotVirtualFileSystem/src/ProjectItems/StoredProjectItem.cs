/*
 * Maps a repository object to a file-system item and turns file operations into repository change
 * sets. A rename sends a title attribute change, a move sends three changes, a delete moves the
 * object to the recycle bin, and hiding toggles a marker attribute. Repository notifications reset
 * the cached access level and refresh visibility, name and state, but only after the object has
 * loaded or proved non-existent. Read-only status comes from the load state, the Edit access flag
 * and the checkout state.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using static Welletec.Pilot.Core.ImmutableExtensions;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public abstract class StoredProjectItem : ProjectItem, IObjectsListener
    {
        private const string TitleAttribute = "$Title";

        /// <summary>
        /// The marker attribute is only checked for presence; its value is always written as an
        /// empty string.
        /// </summary>
        private const string IsHiddenAttribute = "IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD";

        private readonly IObject _storageItem;

        protected readonly IVDriveProjectionsRepository _repository;

        protected readonly IFileStorage _fileStorage;

        /// <summary>
        /// Lazily computed access level. It is reset on object notifications and on person changes,
        /// since either can change the result.
        /// </summary>
        private AccessLevel? _accessLevel;

        protected StoredProjectItem(IObject storageItem, IVDriveProjectionsRepository repository,
            IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings,
            IFileStorage fileStorage, IContextThreadDispatcher dispatcher) : base(itemStateChangedNotifier, settings, dispatcher)
        {
            _storageItem = storageItem ?? throw new ArgumentNullException(nameof(storageItem));
            _repository = repository;
            _fileStorage = fileStorage;
        }

        public IObject StorageItem => _storageItem;

        /// <summary>
        /// True if the source is in the recycle bin or marked deleted; RootFolder uses this to
        /// remove projects.
        /// </summary>
        public bool IsDeleted => StorageItem.Source.IsInRecycleBin() || StorageItem.Source.IsDeleted();
        
        public override string GetDesiredName()
        {
            var o = StorageItem;
            return ProjectItemNameCalculator.Calculate(o.Source, o.Type, _settings.MaxLengthProjectFolderName);
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Ignores notifications until the object is loaded or found non-existent, so state is
            // never built from partial data.
            if (StorageItem.DataState != DataState.Loaded && StorageItem.DataState != DataState.NonExistent)
                return;
            // Only object-level changes can alter access, visibility or name. Every accepted
            // notification, of any type, still refreshes the state.
            if (notificationType == NotificationType.Object)
            {
                _accessLevel = null;
                Invalidate();
            }
            InvalidateState(NotificationTrigger.Update);
        }

        protected virtual void Invalidate()
        {
            InvalidateVisibility();
            InvalidateName();
        }

        /// <summary>
        /// Sets or clears two independent hide flags: one when access rules forbid the object, one
        /// when it is known not to exist.
        /// </summary>
        private void InvalidateVisibility()
        {
            SetHideFlag(HideFlags.ForbiddenObject, AccessCalculator.IsForbidden(_storageItem.Source), NotificationMode.Notify);
            SetHideFlag(HideFlags.NonExistent, _storageItem.DataState == DataState.NonExistent, NotificationMode.Notify);
        }

        private void InvalidateName()
        {
            Parent?.InvalidateName(this, false);
        }

        /// <summary>
        /// Both folders must be ProjectFolders because their storage ids are needed for the change
        /// sets. The rename runs first so the title change is applied before the item is reparented
        /// locally and the move is sent.
        /// </summary>
        public override void Move(string newTitle, IFolderItem oldParentItem, IFolderItem newParentItem)
        {
            if (!(oldParentItem is ProjectFolder oldParent) || !(newParentItem is ProjectFolder newParent))
                throw new InvalidOperationException();
            if (Name != newTitle)
                Rename(newTitle);
            SetParent(newParent);
            ApplyMove(oldParent.StorageItem.Id, newParent.StorageItem.Id);
        }

        /// <summary>
        /// Passing true lets the parent recompute the name even while a handle to this item is
        /// open.
        /// </summary>
        public override void Rename(string newTitle)
        {
            ApplyRename(newTitle);
            Parent.InvalidateName(this, true);
        }

        public override void Delete()
        {
            var itemId = StorageItem.Id;
            // Throws InvalidCastException unless the parent is a ProjectFolder; the recycle-bin
            // move needs the parent's id.
            var oldParentId = ((ProjectFolder)Parent).StorageItem.Id;
            var modifier = _repository.NewModifier();
            modifier.MoveToRecycleBin(itemId, oldParentId);
            modifier.Apply();
        }

        /// <summary>
        /// Builds an old and a new object that differ only in the title attribute. The current name
        /// serves as the old title, and an identical title sends nothing.
        /// </summary>
        private void ApplyRename(string newTitle)
        {
            if (Name.Equals(newTitle, StringComparison.InvariantCulture))
                return;
            var oldObject = new DObject { Id = StorageItem.Id };
            oldObject.Attributes.Add(TitleAttribute, Name);
            var newObject = oldObject.Clone();
            newObject.Attributes[TitleAttribute] = newTitle;
            var changeset = new DChange
            {
                Old = oldObject,
                New = newObject,
            };
            _repository.Apply(new[] { changeset });
        }

        /// <summary>
        /// Three changes applied together: the old parent loses this child, the new parent gains it
        /// with its type id, and the item's ParentId points to the new parent.
        /// </summary>
        private void ApplyMove(Guid oldParentId, Guid newParentId)
        {
            var oldParent = new DObject { Id = oldParentId };
            oldParent.Children.Add(StorageItem.Id, StorageItem.Type.Id);
            DObject oldParentChanged = oldParent.Clone();
            oldParentChanged.Children.Clear();
            DChange changeset1 = new DChange(oldParent, oldParentChanged);
            DObject newParent = new DObject
            {
                Id = newParentId
            };
            DObject newParentChanged = newParent.Clone();
            newParentChanged.Children.Add(StorageItem.Id, StorageItem.Type.Id);
            DChange changeset2 = new DChange(newParent, newParentChanged);
            DObject item = new DObject
            {
                Id = StorageItem.Id
            };
            DObject itemChanged = item.Clone();
            itemChanged.ParentId = newParentId;
            DChange changeset3 = new DChange(item, itemChanged);
            _repository.Apply(new[] { changeset1, changeset2, changeset3 });
        }

        public AccessLevel AccessLevel
        {
            get { return _accessLevel ?? (_accessLevel = StorageItem.CalcAccess(_repository)).Value; }
        }

        public override void Notify(IEnumerable<INPerson> persons)
        {
            _accessLevel = null; //cause access level can change depend on person
        }

        public override bool IsHidden => StorageItem.Attributes.ContainsKey(IsHiddenAttribute);

        public override bool IsReadOnly
        {
            get
            {
                // An object that is not loaded is reported as writable. Otherwise, missing the
                // Edit flag makes it read-only, and with Edit it is read-only only while its state
                // is MustCheckout.
                if (StorageItem.DataState != DataState.Loaded)
                    return false;

                if (!AccessLevel.HasFlag(AccessLevel.Edit))
                    return true;

                return StorageItem.SynchronizationState == SynchronizationState.MustCheckout;
            }
        }

        /// <summary>
        /// The original is cloned before the attribute is set, so only one side carries it. For
        /// true, only the new object has it, which adds the marker. For false, only the old object
        /// has it, which removes the marker.
        /// </summary>
        public override void SetIsHidden(bool value)
        {
            if (IsHidden == value)
                return;
            var originalObject = new DObject { Id = StorageItem.Id };
            var changedObject = originalObject.Clone();
            (value ? changedObject : originalObject).Attributes[IsHiddenAttribute] = string.Empty;
            var changeset = new DChange
            {
                Old = originalObject,
                New = changedObject,
            };
            _repository.Apply(new[] { changeset });
        }
    }
}
