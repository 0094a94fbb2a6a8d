using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Base of every entry of the virtual drive: its parent and name, hide flags, cached state,
    /// and the open handles the file system gives it.
    /// </summary>
    [DebuggerDisplay("Name: {GetDesiredName()}, Type: {GetType().Name}")]
    public abstract class ProjectItem : IItem, IDispatchingListener, IDisposable
    {
        protected readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;

        protected readonly IStorageSettings _settings;

        protected readonly IContextThreadDispatcher _storageDispatcher;

        private IFolderItem _parent;

        private ProjectFileState _state;

        private ProjectFileState _childrenState;

        private PilotStorageIcon _icon;

        private HideFlags _hideFlags;

        /// <summary>
        /// Open handle id to its open sequence; the sequence grows with each open of the item.
        /// </summary>
        private readonly Dictionary<long, long> _openIds = new Dictionary<long, long>();

        private long _openSequence;

        private bool _writeAccessDemanded;

        protected ProjectItem(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
        {
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _settings = settings;
            _storageDispatcher = storageDispatcher;
        }

        /// <summary>
        /// Derived constructors call this once their own fields are set (038's TempFile): the
        /// state, children state and icon are taken without notices.
        /// </summary>
        protected void Initialized()
        {
            _state = CalculateState();
            _childrenState = CalculateChildrenState();
            _icon = CalculateIcon(_state);
        }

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

        public abstract void NotifyChanged(NotificationTrigger trigger);

        public abstract void NotifyAdded(NotificationTrigger trigger);

        public abstract void NotifyRemoved(NotificationTrigger trigger);

        public IContextThreadDispatcher Dispatcher => _storageDispatcher;

        /// <summary>
        /// Setting null is refused; detaching goes through SetParent(null).
        /// </summary>
        public IFolderItem Parent
        {
            get => _parent;
            set => _parent = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The old parent hides the item before the new one adds it; both still see the old parent.
        /// </summary>
        public void SetParent(IFolderItem parent)
        {
            _parent?.HideChild(this, NotificationMode.Notify);
            parent?.AddChild(this, NotificationMode.Notify);
            _parent = parent;
        }

        /// <summary>
        /// The name the parent gave (a clash resolved with an index) wins over the desired one.
        /// </summary>
        public string Name => _parent?.GetChildName(this) ?? GetDesiredName();

        public string FullPath
        {
            get
            {
                if (_parent == null)
                    return Name;
                // An item without a name (the root) adds no path segment.
                if (string.IsNullOrEmpty(Name))
                    return _parent.FullPath;
                return System.IO.Path.Combine(_parent.FullPath, Name);
            }
        }

        public ProjectFileState State => _state;

        public ProjectFileState ChildrenState => _childrenState;

        public PilotStorageIcon Icon => _icon;

        public virtual bool IsProject => false;

        public virtual bool IsMountable => false;

        public virtual bool IsEcm => false;

        public virtual bool IsSystem => false;

        public virtual bool IsTempItem => false;

        /// <summary>
        /// Any hide flag makes the item invisible.
        /// </summary>
        public bool IsVisible => _hideFlags == HideFlags.None;

        public bool Shown => _parent != null && _parent.WasListed;

        /// <summary>
        /// The parent hears of it only when the visibility flips.
        /// </summary>
        public void SetHideFlag(HideFlags hideFlag, bool enableFlag, NotificationMode notificationMode)
        {
            var wasVisible = IsVisible;
            if (enableFlag)
                _hideFlags |= hideFlag;
            else
                _hideFlags &= ~hideFlag;

            if (wasVisible == IsVisible || _parent == null)
                return;

            if (IsVisible)
                _parent.AddChild(this, notificationMode);
            else
                _parent.HideChild(this, notificationMode);
        }

        public bool IsOpened => _openIds.Count > 0;

        /// <summary>
        /// The latest open: its id and sequence.
        /// </summary>
        public bool TryGetOpenId(out long openId, out long openSequence)
        {
            if (_openIds.Count == 0)
            {
                openId = 0;
                openSequence = 0;
                return false;
            }
            var last = _openIds.OrderByDescending(x => x.Value).First();
            openId = last.Key;
            openSequence = last.Value;
            return true;
        }

        public void OpenHandle(long id)
        {
            var first = _openIds.Count == 0;
            _openIds[id] = ++_openSequence;
            if (first)
                OnOpened();
        }

        /// <summary>
        /// The demanded write access lasts until the last handle closes.
        /// </summary>
        public void CloseHandle(long id)
        {
            if (!_openIds.Remove(id) || _openIds.Count > 0)
                return;
            OnClosed();
            _writeAccessDemanded = false;
        }

        /// <summary>
        /// The sequence the file system gave the latest open of this item (Pismo's open
        /// sequence); a close with an older one is stale.
        /// </summary>
        public long OpenSequence { get; set; }

        public void UpdateOpenSequence(long openId, long openSequence)
        {
            OpenSequence = openSequence;
        }

        public bool CheckCloseSequence(long openId, long openSequence)
        {
            return _openIds.ContainsKey(openId) && openSequence >= OpenSequence;
        }

        /// <summary>
        /// Set once the person was told the opened item is outdated, so it is told once.
        /// </summary>
        public bool SuppressOutdatedNotification { get; set; }

        public bool WriteAccessDemanded => _writeAccessDemanded;

        public virtual void DemandWriteAccess()
        {
            _writeAccessDemanded = true;
        }

        public virtual bool DemandMove()
        {
            return true;
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
            _parent?.OnChildClosed(this);
        }

        /// <summary>
        /// Listeners hear only of a real change; the parent is recalculated before this item
        /// reports, so ancestors are current when listeners read them.
        /// </summary>
        public void InvalidateState(NotificationTrigger trigger)
        {
            var state = CalculateState();
            var childrenState = CalculateChildrenState();
            var icon = CalculateIcon(state);
            if (state == _state && childrenState == _childrenState && icon == _icon)
                return;
            _state = state;
            _childrenState = childrenState;
            _icon = icon;
            _parent?.InvalidateState(trigger);
            NotifyItemChanged(trigger);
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
        /// The first matching state in priority order gives the icon.
        /// </summary>
        private static PilotStorageIcon CalculateIcon(ProjectFileState state)
        {
            if ((state & ProjectFileState.Conflicted) != 0)
                return PilotStorageIcon.Conflicted;
            if ((state & ProjectFileState.Aborted) != 0)
                return PilotStorageIcon.Aborted;
            if ((state & ProjectFileState.Locked) != 0)
                return PilotStorageIcon.Locked;
            if ((state & ProjectFileState.Edited) != 0)
                return PilotStorageIcon.Edited;
            if ((state & ProjectFileState.NotSent) != 0)
                return PilotStorageIcon.NotSent;
            if ((state & ProjectFileState.Outdated) != 0)
                return PilotStorageIcon.Outdated;
            if ((state & ProjectFileState.Temp) != 0)
                return PilotStorageIcon.Temp;
            if ((state & ProjectFileState.Loaded) != 0)
                return PilotStorageIcon.Loaded;
            return PilotStorageIcon.NotLoaded;
        }

        /// <summary>
        /// Items without a parent send nothing; the parent reports its change first.
        /// </summary>
        public void NotifyItemAdded(NotificationTrigger trigger)
        {
            if (_parent == null)
                return;
            _parent.NotifyItemChanged(trigger);
            NotifyAdded(trigger);
        }

        public void NotifyItemRemoved(NotificationTrigger trigger)
        {
            if (_parent == null)
                return;
            NotifyRemoved(trigger);
        }

        public void NotifyItemChanged(NotificationTrigger trigger)
        {
            if (_parent == null)
                return;
            NotifyChanged(trigger);
        }

        public virtual void Notify(IEnumerable<INPerson> persons)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
