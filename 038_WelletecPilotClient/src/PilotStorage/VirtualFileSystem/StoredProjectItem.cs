/*
 * Backs a project item with a repository object. It reads name, hidden flag, access and read-only
 * status from that object, and writes renames, moves, deletes and hidden changes back as changes
 * built from old and new object pairs. It listens for both object and person notifications. An
 * object notification for a loaded object drops the cached access level and re-derives visibility
 * and name on Changed, then always recomputes state. A person notification only drops the cached
 * access level, so the next read recalculates it.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.Tools.GroupOperationResult;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.Extensions;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
	public abstract class StoredProjectItem : ProjectItem, IObjectsListener, IListener<INPerson>
	{
		private readonly IObject _storageItem;
		protected readonly IVDriveProjectionsRepository _repository;
		protected readonly IPilotStorage _storage;
		private readonly IFileStorage _fileStorage;
		/// <summary>
		/// Cached access level; null means it must be recalculated on next read.
		/// </summary>
		private AccessLevel? _accessLevel;

		protected StoredProjectItem(IObject storageItem, IVDriveProjectionsRepository repository, IPilotStorage storage, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IFileStorage fileStorage)
			: base(itemStateChangedNotifier, settings)
		{
			if (storageItem == null)
				throw new ArgumentNullException("storageItem");

			_storageItem = storageItem;
			_repository = repository;
			_storage = storage;
			_fileStorage = fileStorage;

			// Subscribes during construction, so notifications can arrive before a subclass
			// constructor finishes.
			repository.Subscribe(this);
		}

		public IObject StorageItem
		{
			get { return _storageItem; }
		}

		public bool IsDeleted
		{
			get { return StorageItem.Source.IsInRecycleBin() || StorageItem.Source.IsDeleted(); }
		}

		public override string GetDesiredName()
		{
			var storageItem = StorageItem;
			return ProjectItemNameCalculator.Calculate(storageItem.Source, storageItem.Type);
		}

		public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
		{
			// Notifications for objects that are not loaded are ignored.
			if (StorageItem.DataState != DataState.Exists && StorageItem.DataState != DataState.Deleted)
				return;

			// Only Changed clears the access cache and refreshes visibility and name; other
			// notification types just recompute state.
			if (notificationType == NotificationType.Changed)
			{
				_accessLevel = null;
				Invalidate();
			}

			InvalidateState(NotificationTrigger.FromServer);
		}

		protected virtual void Invalidate()
		{
			InvalidateVisibility();
			InvalidateName();
		}

		/// <summary>
		/// Each flag is set or cleared on its own: forbidden objects get ForbiddenObject, deleted
		/// data gets NonExistent.
		/// </summary>
		private void InvalidateVisibility()
		{
			SetHideFlag(HideFlags.ForbiddenObject, _storageItem.Source.IsForbidden());
			SetHideFlag(HideFlags.NonExistent, _storageItem.DataState == DataState.Deleted);
		}

		private void InvalidateName()
		{
			if (Parent == null)
				return;

			Parent.InvalidateName(this, false);
		}

		public void Notify(IEnumerable<INPerson> e)
		{
			_accessLevel = null;
		}

		/// <summary>
		/// Both parents must be ProjectFolder or the move throws. The rename happens first, then
		/// the local relink, then the repository move by folder ids.
		/// </summary>
		public override void Move(string newTitle, IFolderItem oldParentItem, IFolderItem newParentItem)
		{
			var oldParent = oldParentItem as ProjectFolder;
			var newParent = newParentItem as ProjectFolder;
			if (oldParent == null || newParent == null)
				throw new InvalidOperationException();
			if (Name != newTitle)
				Rename(newTitle);
			SetParent(newParent);
			ApplyMove(oldParent.StorageItem.Id, newParent.StorageItem.Id);
		}

		public override void Rename(string newTitle)
		{
			ApplyRename(newTitle);
			Parent.InvalidateName(this, true);
		}

		/// <summary>
		/// Assumes the parent is a ProjectFolder, whose id is passed with the item id to the
		/// recycle-bin move; the modifier does not merge changes.
		/// </summary>
		public override void Delete()
		{
			var id = StorageItem.Id;
			var parentId = ((ProjectFolder) Parent).StorageItem.Id;
			var modifier = _repository.NewModifier(MergeChangePolicy.NoMerge);
			modifier.MoveToRecycleBin(id, parentId, new FileStorageProvider(_fileStorage));
			modifier.Apply();
		}

		/// <summary>
		/// The change carries only the title attribute, with the current Name as the old value; an
		/// identical title sends nothing.
		/// </summary>
		private void ApplyRename(string newTitle)
		{
			if (Name.Equals(newTitle, StringComparison.InvariantCulture))
				return;

			var oldObject = new DObject{Id = StorageItem.Id}.Add(SystemAttributes.TITLE, Name);
			var newObject = oldObject.Clone();
			newObject.Attributes[SystemAttributes.TITLE] = newTitle;
			var change = new DChange
			{
				Old = oldObject,
				New = newObject
			};
			_repository.Apply(change);
		}

		/// <summary>
		/// Three changes are applied together: the old parent loses the child, the new parent gains
		/// it, and the item's ParentId moves to the new parent.
		/// </summary>
		private void ApplyMove(Guid oldParentId, Guid newParentId)
		{
			var oldParent = new DObject{ Id = oldParentId }.Add(StorageItem.Id, StorageItem.Type.Id);
			var newOldParent = oldParent.Clone();
			newOldParent.Children.Clear();
			var oldParentChange = new DChange(oldParent, newOldParent);

			var newParent = new DObject { Id = newParentId };
			var oldNewParent = newParent.Clone();
			oldNewParent.Add(StorageItem.Id, StorageItem.Type.Id);
			var newParentChange = new DChange(newParent, oldNewParent);

			var oldItem = new DObject { Id = StorageItem.Id };
			var newItem = oldItem.Clone();
			newItem.ParentId = newParentId;
			var itemChange = new DChange(oldItem, newItem);

			_repository.Apply(oldParentChange, newParentChange, itemChange);
		}

		/// <summary>
		/// Computed from the repository on first read and cached until a notification clears it.
		/// </summary>
		public AccessLevel AccessLevel
		{
			get { return (_accessLevel ?? (_accessLevel = StorageItem.CalcAccess(_repository))).Value; }
		}

		public override bool IsHidden
		{
			get { return StorageItem.Attributes.ContainsKey("IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"); }
		}

		/// <summary>
		/// Data that does not exist is reported writable. Otherwise the item is read-only without
		/// the Edit right, or when the item or its direct parent is archived and removed.
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				if (StorageItem.DataState != DataState.Exists)
					return false;
				if (!AccessLevel.HasFlag(AccessLevel.Edit))
					return true;
				if (StorageItem.SynchronizationState == SynchronizationState.ArchivedAndRemoved)
					return true;

				return StorageItem.Parent != null && StorageItem.Parent.SynchronizationState == SynchronizationState.ArchivedAndRemoved;
			}
		}

		/// <summary>
		/// The attribute appears only on the new object when hiding and only on the old one when
		/// unhiding, so the change adds or removes it.
		/// </summary>
		public override void SetIsHidden(bool value)
		{
			if(IsHidden == value)
				return;
			var oldItem = new DObject { Id = StorageItem.Id };
			var newItem = oldItem.Clone();
			(value ? newItem : oldItem).Attributes[SystemAttributes.IS_HIDDEN] = string.Empty;
			var change = new DChange{Old = oldItem, New = newItem};
			_repository.Apply(change);
		}
	}
}
