/*
 * Represents an item in a virtual file tree and holds what every such item shares: a parent link,
 * open-handle bookkeeping, hide flags, and a cached state, children state and icon. Subclasses
 * compute the state and children state. A subclass calls Initialized once to fill that cache.
 * After that, InvalidateState recomputes the cache and, only when something changed, passes the
 * invalidation to the parent and raises the subclass's change notification. Visibility changes and
 * SetParent go through the parent's AddChild and HideChild, while Name and FullPath ask the parent
 * for the child's name before falling back to GetDesiredName.
 */
using Welletec.Pilot.Client.PilotStorage.Tools.GroupOperationResult;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;
using System;
using System.Diagnostics;
using System.IO;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    [DebuggerDisplay("Name: {GetDesiredName()}, Type: {GetType().Name}")]
    public abstract class ProjectItem : IItem, IDisposable
    {
        protected readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;
        protected readonly IStorageSettings _settings;
        private IFolderItem _parent;

        private PilotStorageIcon _icon;
        /// <summary>
        /// Cached result of CalculateState; in this class it is written only by Initialized and
        /// InvalidateState.
        /// </summary>
        protected ProjectFileState _state;
        private ProjectFileState _childrenState;
        /// <summary>
        /// Bit set of reasons to hide the item; the item counts as visible only while no bit is
        /// set.
        /// </summary>
        protected HideFlags _hideFlags;

        /// <summary>
        /// Of the open and close times, the one not currently in use is parked at
        /// DateTime.MaxValue.
        /// </summary>
        private DateTime _openTime;
        private DateTime _closeTime;
        /// <summary>
        /// Zero means the item is not open; OpenPeriod, ClosePeriod and OpenHandle all test against
        /// zero.
        /// </summary>
        private long _handle;
        /// <summary>
        /// Highest access level asked for through DemandAccess; CloseHandle resets it to zero,
        /// OpenHandle does not touch it.
        /// </summary>
        private int _currentOpenAccess;

        public abstract string GetDesiredName();

        public abstract bool IsDirectory { get; }

        public abstract bool IsHidden { get; }

        public abstract bool IsReadOnly { get; }

        public abstract DateTime LastAccessTime { get; }

        public abstract DateTime LastWriteTime { get; }

        public abstract DateTime CreationTime { get; }

        public abstract void Move(string newName, IFolderItem oldParent, IFolderItem newParent);

        public abstract void Rename(string newTitle);

        public abstract void Delete();

        public abstract void ReplaceWith(ProjectItem item);

        public abstract FileOperationResult Revert(bool forcibly);

        public abstract void Download();

        public abstract void SetIsHidden(bool value);

        public abstract void SetCreationTime(DateTime creation);

        public abstract void SetLastAccessTime(DateTime accessed);

        public abstract void SetLastWriteTime(DateTime modifed);

        public abstract FileOperationResult Discard(bool forcibly);

        public abstract FileOperationResult GetLatestVersion(bool forcibly);

        public abstract FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly);

        public abstract FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly);

        protected internal abstract void NotifyChanged(NotificationTrigger trigger);

        protected internal abstract void NotifyAdded(NotificationTrigger trigger);

        protected internal abstract void NotifyRemoved(NotificationTrigger trigger);

        protected ProjectItem(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings)
        {
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _settings = settings;
        }

        /// <summary>
        /// Calculate methods are virtual and may read subclass fields, so this must run at the end
        /// of the subclass constructor. The icon is derived from the freshly computed state, so
        /// state goes first.
        /// </summary>
        protected void Initialized()
        {
            _state = CalculateState();
            _childrenState = CalculateChildrenState();
            _icon = CalculateIcon(_state);
        }

        /// <summary>
        /// The setter rejects null and only stores the link; it does not update the parent's child
        /// list the way SetParent does.
        /// </summary>
        public IFolderItem Parent
        {
            get { return _parent; }
            set
            {
                if (value == null)
                    throw new NullReferenceException();
                _parent = value;
            }
        }

        public long Handle
        {
            get { return _handle; }
        }

        public long OpenSequence { get; set; }

        public virtual int OpenAccess
        {
            get { return _currentOpenAccess; }
        }

        /// <summary>
        /// OnOpened fires only on the move from closed (handle 0) to open. Opening again with
        /// another id just swaps the handle and restarts the open clock.
        /// </summary>
        public void OpenHandle(long id)
        {
            if (_handle == 0)
                OnOpened();
            
            _handle = id;
            _openTime = DateTime.UtcNow;
            _closeTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Handle and access are cleared before OnClosed, so the parent's OnChildClosed already
        /// sees the item as closed.
        /// </summary>
        public void CloseHandle()
        {
            _handle = 0;
            _currentOpenAccess = 0;
            OnClosed();
            _closeTime = DateTime.UtcNow;
            _openTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Keeps the maximum: asking for 2 and then 1 leaves 2 until the handle is closed.
        /// </summary>
        public void DemandAccess(int accessLevel)
        {
            _currentOpenAccess = Math.Max(accessLevel, _currentOpenAccess);
        }

        public virtual bool DemandMove()
        {
            return true;
        }

        /// <summary>
        /// Valid only while open; while closed it throws, and ClosePeriod is the matching measure.
        /// </summary>
        public TimeSpan OpenPeriod
        {
            get
            {
                if (Handle == 0)
                    throw new InvalidOperationException("Item is not opened");
                return DateTime.UtcNow - _openTime;
            }
        }

        public TimeSpan ClosePeriod
        {
            get
            {
                if (Handle != 0)
                    throw new InvalidOperationException("Item is not closed");
                return DateTime.UtcNow - _closeTime;
            }
        }

        public bool IsVisible
        {
            get { return _hideFlags == HideFlags.None; }
        }
        /// <summary>
        /// True only when the item has a parent and that parent reports it was listed.
        /// </summary>
        public bool Shown
        {
            get { return Parent != null && Parent.WasListed; }
        }

        /// <summary>
        /// Compares visibility before and after the flag change and tells the parent only when it
        /// flips. For example, with ForbiddenObject already set, adding NonExistent keeps the item
        /// hidden and makes no parent call.
        /// </summary>
        public void SetHideFlag(HideFlags hideFlag, bool enableFlag)
        {
            var isVisible = IsVisible;
            if (enableFlag)
                _hideFlags |= hideFlag;
            else
                _hideFlags &= ~hideFlag;

            var currentVisibility = IsVisible;

            if (isVisible == currentVisibility)
                return;
            if (Parent == null)
                return;

            if (currentVisibility)
                Parent.AddChild(this);
            else
                Parent.HideChild(this);
        }

        public virtual bool IsTempItem
        {
            get { return false; }
        }

        public virtual void OnOpened()
        {
        }

        public virtual void OnClosed()
        {
            if (Parent != null) Parent.OnChildClosed(this);
        }

        /// <summary>
        /// The parent may hold a different name for this child; when it returns null, the item's
        /// own desired name is used.
        /// </summary>
        public string Name
        {
            get
            {
                if (Parent == null)
                    return GetDesiredName();
                return Parent.GetChildName(this) ?? GetDesiredName();
            }
        }

        public virtual bool IsProject
        {
            get { return false; }
        }

        public virtual bool IsMountable
        {
            get { return false; }
        }

        public virtual bool IsEcm
        {
            get { return false; }
        }

        /// <summary>
        /// Built recursively through the parents; an item with an empty name resolves to its
        /// parent's path.
        /// </summary>
        public string FullPath
        {
            get
            {
                if (_parent == null)
                    return Name;

                if (string.IsNullOrEmpty(Name))
                    return _parent.FullPath;

                return System.IO.Path.Combine(_parent.FullPath, Name);
            }
        }

        public ProjectFileState State
        {
            get { return _state; }
        }

        public ProjectFileState ChildrenState
        {
            get { return _childrenState; }
        }

        public PilotStorageIcon Icon
        {
            get { return _icon; }
        }

        public bool SuppressOutdatedNotification { get; set; }

        /// <summary>
        /// Returns early when state, children state and icon are all unchanged, which also stops
        /// the walk up the tree at the first ancestor that does not change. Ancestors are updated
        /// before this item's own change notification is sent.
        /// </summary>
        public void InvalidateState(NotificationTrigger trigger)
        {
            var newState = CalculateState();
            var newChildrenState = CalculateChildrenState();
            var newIcon = CalculateIcon(newState);
            
            if (newState == _state && newChildrenState == _childrenState && newIcon == _icon)
                return;

            _state = newState;
            _childrenState = newChildrenState;
            _icon = newIcon;

            if (Parent != null)
                Parent.InvalidateState(trigger);

            OnStateChanged();
            NotifyItemChanged(trigger);
        }

        /// <summary>
        /// Re-enables outdated notifications after any state change; overrides need to call this
        /// base to keep that.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            SuppressOutdatedNotification = false;
        }

        /// <summary>
        /// Writes the field directly, skipping the Parent setter's null check, so null detaches the
        /// item. Both the old and the new parent are updated before the link changes.
        /// </summary>
        public void SetParent(IFolderItem parent)
        {
            var oldParent = Parent;
            if (oldParent != null)
            {
                oldParent.HideChild(this);
            }
            var newParent = parent;
            if (newParent != null)
            {
                newParent.AddChild(this);
            }
            _parent = newParent;
        }

        protected virtual ProjectFileState CalculateState()
        {
            return ProjectFileState.None;
        }

        protected virtual ProjectFileState CalculateChildrenState()
        {
            return ProjectFileState.None;
        }

        /// <summary>
        /// Checks flags in a fixed precedence, so the first matching flag wins. For example, a
        /// state with both Conflict and Write gives Conflict, and ConflictRevert outranks
        /// everything else.
        /// </summary>
        private PilotStorageIcon CalculateIcon(ProjectFileState state)
        {
            if ((state & ProjectFileState.ConflictRevert) != 0)
                return PilotStorageIcon.Error;

            if ((state & ProjectFileState.FileDiffer) != 0)
                return PilotStorageIcon.FileDiffer;

            if ((state & ProjectFileState.Conflict) != 0)
                return PilotStorageIcon.Conflict;

            if (((state & ProjectFileState.Secondary) != 0) || ((state & ProjectFileState.NewMajor) != 0))
                return PilotStorageIcon.Expand;

            if ((state & ProjectFileState.NewMinor) != 0)
                return PilotStorageIcon.NewMinor;

            if ((state & ProjectFileState.Write) != 0)
                return PilotStorageIcon.Write;

            if ((state & ProjectFileState.Read) != 0)
                return PilotStorageIcon.Read;

            return PilotStorageIcon.None;
        }

        /// <summary>
        /// The parent gets a change notice first and then the item sends its own added notice; an
        /// item without a parent sends nothing.
        /// </summary>
        public void NotifyItemAdded(NotificationTrigger trigger)
        {
            if (Parent == null)
                return;
            Parent.NotifyItemChanged(trigger);
            NotifyAdded(trigger);
        }

        /// <summary>
        /// Like the other notify methods, this does nothing for an item without a parent.
        /// </summary>
        public void NotifyItemRemoved(NotificationTrigger trigger)
        {
            if (Parent == null)
                return;

            NotifyRemoved(trigger);
        }

        public void NotifyItemChanged(NotificationTrigger trigger)
        {
            if (Parent == null)
                return;

            NotifyChanged(trigger);
        }

        protected virtual void NotifyOnWriteActivity()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
