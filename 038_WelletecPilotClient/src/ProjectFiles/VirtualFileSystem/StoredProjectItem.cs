/*
 * Binds a project file system item to a pilot storage object and writes its changes back to the
 * repository. Object notifications reach Notify, which resets the cached access level and
 * recomputes hide flags and name through Invalidate, which derived classes may override. Rename,
 * Move, Delete and SetIsHidden each build before and after object snapshots and apply them through
 * the repository. AccessLevel is computed lazily and cached until either kind of notification
 * clears it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.ProjectFiles.Events;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    /// <summary>
    /// Элемент проектной файловой системы, который содержится в пилоте.
    /// </summary>
    public abstract class StoredProjectItem : ProjectItem, IObjectsListener, IListener<NPerson>
    {
        private readonly IObject _storageItem;
        /// <summary>
        /// One ObjectSecurity instance is reused by every access calculation of this item.
        /// </summary>
        private readonly ObjectSecurity _objectSecurity = new ObjectSecurity();
        protected readonly IVDriveProjectionsRepository _repository;
        /// <summary>
        /// Cached access level; null means not yet computed, and both Notify overloads reset it to
        /// null.
        /// </summary>
        private AccessLevel? _accessLevel;
        protected readonly IPilotStorage _storage;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="StoredProjectItem"/>.
        /// </summary>
        protected StoredProjectItem(IObject storageItem, IVDriveProjectionsRepository repository, IPilotStorage storage, IShellHelper shellHelper) : base(shellHelper)
        {
            if (storageItem == null) throw new ArgumentNullException("storageItem");

            _storageItem = storageItem;
            _repository = repository;
            _storage = storage;
            // Registers for person notifications, which reach Notify(IEnumerable<NPerson>) and
            // drop the cached access level.
            _repository.Subscribe((IListener<NPerson>)this);
        }

        /// <summary>
        /// Обьект, для которого создается элемент ПФС.
        /// </summary>
        public IObject StorageItem
        {
            get { return _storageItem; }
        }

        public bool IsDeleted
        {
            get { return StorageItem.Source.IsInRecycleBin || StorageItem.Source.IsDeleted; }
        }

        /// <summary>
        /// Вычислить имя, которое хочит иметь данный элемент.
        /// </summary>
        public override string GetDesiredName()
        {
            var obj = StorageItem;
            return ProjectItemNameCalculator.Calculate(obj.Source, obj.Type);
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Notifications that arrive before the object is loaded or found absent are ignored,
            // so the cached access level and hide flags stay as they were until a notification
            // comes after that.
            if (StorageItem.DataState != DataState.Loaded && StorageItem.DataState != DataState.Absent) return;

            _accessLevel = null;
            Invalidate();
            InvalidateState();
        }

        protected virtual void Invalidate()
        {
            InvalidateVisibility();
            InvalidateName();
        }

        private void InvalidateVisibility()
        {
            // Both flags are recomputed on each call, so they can also be cleared: an object that
            // was absent and is now loaded loses NonExistent.
            SetHideFlag(HideFlags.ForbiddenObject, AccessCalculator.IsForbidden(_storageItem.Source.DObject()));
            SetHideFlag(HideFlags.NonExistent, _storageItem.DataState == DataState.Absent);
        }

        private void InvalidateName()
        {
            // An item not yet attached to a folder has no parent to recompute its name, so nothing
            // happens.
            if (Parent == null)
                return;

            // Passes false, whereas Rename passes true after an explicit title change.
            Parent.InvalidateName(this, false);
        }

        public void Notify(IEnumerable<NPerson> e)
        {
            _accessLevel = null;
        }

        public override void Move(string newTitle, IFolderItem oldParentItem, IFolderItem newParentItem)
        {
            var oldParent = oldParentItem as ProjectFolder;
            var newParent = newParentItem as ProjectFolder;
            // Both parents must be ProjectFolder because their storage ids are needed for the move
            // record; otherwise InvalidOperationException is thrown before anything changes.
            if (oldParent == null || newParent == null)
                throw new InvalidOperationException();

            // The rename is applied only when the title differs; after it the parent is updated
            // locally, and then the move is written to the repository.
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

        public override void Delete()
        {
            var id = StorageItem.Id;
            // The cast throws InvalidCastException if the parent is not a ProjectFolder; its id is
            // passed with the item id to the recycle-bin move.
            var parentId = ((ProjectFolder)Parent).StorageItem.Id;

            var modifier = _repository.NewModifier();
            modifier.MoveToRecycleBin(id, parentId);
            modifier.Apply();
        }

        private void ApplyRename(string newTitle)
        {
            // The before snapshot holds only the id and the current Name; after differs only in
            // that attribute, so renaming A.dwg to B.dwg yields a change touching just that one
            // value.
            var before = new DObject { Id = StorageItem.Id };
            before.Attributes.Add("Title 4C281306-E329-423A-AF45-7B39EC30273F", Name);
            var after = before.Clone();
            after.Attributes["Title 4C281306-E329-423A-AF45-7B39EC30273F"] = newTitle;
            var change = new NChange(new DChange
            {
                Old = before,
                New = after
            });

            _repository.Apply(new[] { change });
        }

        private void ApplyMove(Guid oldParentId, Guid newParentId)
        {
            // Builds three changes that are applied in one call: the old parent loses the child,
            // the new parent gains it, and the item's ParentId points to the new parent.
            var before = new DObject { Id = oldParentId };
            before.Children.Add(StorageItem.Id, StorageItem.Type.Id);
            var after = before.Clone();
            after.Children.Clear();
            var change = new NChange(new NObject(before), new NObject(after));

            var before2 = new DObject { Id = newParentId };
            var after2 = before2.Clone();
            after2.Children.Add(StorageItem.Id, StorageItem.Type.Id);
            var change2 = new NChange(new NObject(before2), new NObject(after2));

            var before3 = new DObject { Id = StorageItem.Id };
            var after3 = before3.Clone();
            after3.ParentId = newParentId;
            var change3 = new NChange(new NObject(before3), new NObject(after3));

            _repository.Apply(new[] { change, change2, change3 });
        }

        public AccessLevel AccessLevel
        {
            get
            {
                // Computed on first read and cached until a notification resets the field.
                if (_accessLevel == null)
                    _accessLevel = StorageItem.CalcAccess(_repository, _objectSecurity);
                return _accessLevel.Value;
            }
        }

        public override bool IsHidden
        {
            // Only the presence of the key matters, not its value.
            get { return StorageItem.Attributes.ContainsKey("IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"); }
        }

        public override void SetIsHidden(bool value)
        {
            if (IsHidden == value)
                return;

            var before = new DObject { Id = StorageItem.Id };
            var after = before.Clone();
            // Putting the key into after adds the attribute when hiding; putting it into before
            // makes the change remove it when unhiding. An empty value is enough since only
            // presence is checked.
            var obj = value ? after : before;
            obj.Attributes["IsHidden FDF5475C-93FA-41F3-8243-F1810854DEBD"] = string.Empty;

            var change = new NChange(new DChange { Old = before, New = after });
            _repository.Apply(new[] { change });
        }

    }
}
