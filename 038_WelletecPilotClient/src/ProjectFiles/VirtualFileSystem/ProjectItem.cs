/*
 * Provides the abstract base for every node of the virtual drive tree, pairing abstract
 * file-system operations with shared bookkeeping: parent link, open handle, hide flags and cached
 * state. Names and paths are resolved through the parent folder, which may assign a name other
 * than the desired one. Hiding, showing and handle closing are reported to the parent, state
 * changes propagate up the parent chain, and shell notifications use the computed FullPath.
 * Subclasses call Initialized to cache the first state; until then State holds the enum's default
 * value.
 */
using System;
using System.Diagnostics;
using System.IO;
using Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    [DebuggerDisplay("Name: {GetDesiredName()}, Type: {GetType().Name}")]
    public abstract class ProjectItem : IItem, IDisposable
    {
        private readonly IShellHelper _shellHelper;
        private IFolderItem _parent;
        /// <summary>
        /// Cached result of CalculateState; it is updated only by Initialized and InvalidateState.
        /// </summary>
        protected ProjectFileState _state;
        /// <summary>
        /// Zero means the item is not open.
        /// </summary>
        private long _handle;
        private HideFlags _hideFlags;
        private DateTime _openTime;
        public abstract string GetDesiredName();
        public abstract bool IsDirectory { get; }
        public abstract bool IsHidden { get; }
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

        protected ProjectItem(IShellHelper shellHelper)
        {
            _shellHelper = shellHelper;    
        }

        /// <summary>
        /// Being protected and separate from the constructor, this lets a subclass compute its
        /// state after its own fields are set, since the virtual CalculateState would otherwise run
        /// before the derived constructor body.
        /// </summary>
        protected void Initialized()
        {
            _state = CalculateState();    
        }
        
        public IFolderItem Parent
        {
            get { return _parent; }
            // Rejects null with NullReferenceException; SetParent writes the field directly and
            // can clear it.
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                _parent = value;
            }
        }

        public long Handle
        {
            get { return _handle; }
        }

        public long OpenSequence { get; set;}

        /// <summary>
        /// OnOpened fires only on the move from closed (0) to open; a second open with a new id
        /// replaces the id and restarts the clock without another OnOpened.
        /// </summary>
        public void OpenHandle(long id)
        {
            if (_handle == 0)
            {
                OnOpened();    
            }
            _handle = id;
            _openTime = DateTime.UtcNow;
        }

        public void CloseHandle()
        {
            // Clears the handle and calls OnClosed even if the item was not open.
            _handle = 0;
            OnClosed();
        }

        public TimeSpan OpenPeriod
        {
            get
            {
                // Example: opened at 10:00:00 UTC and read at 10:00:05 gives five seconds; reading
                // while closed throws.
                if (_handle == 0)
                {
                    throw new InvalidOperationException("Item is not opened");
                }
                return DateTime.UtcNow - _openTime;
            }
        }

        public bool IsVisible 
        {
            get { return _hideFlags == HideFlags.None; }
        }

        /// <summary>
        /// Flags combine, and the item is visible only when all are cleared. Example: with two
        /// flags set, clearing one leaves it hidden and the parent is not called; the parent hears
        /// only about real visibility changes, with AddChild on becoming visible and HideChild on
        /// becoming hidden.
        /// </summary>
        public void SetHideFlag(HideFlags hideFlag, bool enableFlag)
        {
            var wasVisible = IsVisible;

            if (enableFlag)
            {
                _hideFlags |= hideFlag;
            }
            else
            {
                _hideFlags &= ~hideFlag;
            }

            var isVisible = IsVisible;
            if (wasVisible != isVisible && Parent != null)
            {
                if (isVisible)
                {
                    Parent.AddChild(this);
                }
                else
                {
                    Parent.HideChild(this);
                }
            }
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
            if (Parent != null)
            {
                Parent.OnChildClosed(this);
            }
        }

        public string Name
        {
            get
            {
                // A name assigned by the parent wins; if the parent returns null, or there is no
                // parent, the desired name is used.
                return Parent != null ? Parent.GetChildName(this) ?? GetDesiredName() : GetDesiredName();
            }
        }

        public string FullPath
        {
            get
            {
                if (_parent == null)
                {
                    return Name;
                }

                // An empty name yields the parent's path. Example: root name "", project "P", file
                // "a.txt" gives "P" then Path.Combine("P", "a.txt").
                return string.IsNullOrEmpty(Name) ? _parent.FullPath : Path.Combine(_parent.FullPath, Name);
            }
        }

        public ProjectFileState State
        {
            get { return _state; }
        }

        public bool CanBeUnmounted
        {
            get
            {
                var state = State;
                // Items that are new, updated, loading or locked must stay mounted; every other
                // state allows unmounting.
                return state != ProjectFileState.New &&
                    state != ProjectFileState.Updated &&
                    state != ProjectFileState.Loading &&
                    state != ProjectFileState.Locked;
            }
        }

        /// <summary>
        /// Acts only when the recalculated state differs; the parent then recalculates its own
        /// state, so propagation climbs until a level whose state does not change, and the shell is
        /// notified after the parent chain.
        /// </summary>
        public void InvalidateState()
        { 
            var newState = CalculateState();
            if (newState != _state)
            {
                _state = newState;
                if (Parent != null)
                {
                    Parent.InvalidateState();     
                }
                NotifyItemChanged();
            }
        }

        /// <summary>
        /// Hides the item in the old parent rather than removing it, adds it to the new one, and
        /// sets the field directly, so a null parent detaches the item without the setter's check.
        /// </summary>
        public void SetParent(IFolderItem parent)
        {
            var p = Parent;
            var folder = p as IFolderItem;
            if (folder != null)
            {
                folder.HideChild(this);
            }

            var item = parent;
            if (item != null)
            {
                item.AddChild(this);
            }

            _parent = item;
        }

        /// <summary>
        /// Subclasses override this; the base item is always Actual.
        /// </summary>
        protected virtual ProjectFileState CalculateState()
        {
            return ProjectFileState.Actual;
        }

        /// <summary>
        /// IsDirectory picks whether the shell hears of a directory or a file at the current
        /// FullPath.
        /// </summary>
        public void NotifyAdded()
        {
            if (IsDirectory)
            {
                _shellHelper.DirectoryAdded(FullPath);
            }
            else
            {
                _shellHelper.FileAdded(FullPath);
            }
        }

        public void NotifyRemoved()
        {
            if (IsDirectory)
            {
                _shellHelper.DirectoryRemoved(FullPath);
            }
            else
            {
                _shellHelper.FileRemoved(FullPath);
            }
        }

        public void NotifyItemChanged()
        {
            _shellHelper.ItemChanged(FullPath);
        }

        /// <summary>
        /// Nothing to release in the base; subclasses may override.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
