/*
 * Presents a Recycle Bin shortcut as a read-only system file in the virtual drive. The constructor
 * writes a fresh .lnk into the temp path, deleting any previous one, and size, timestamps and
 * content are all read from that file on disk. Its state is fixed at Loaded, and notifications
 * carry an empty Guid. Edits are silently ignored, while replace, revert, download and version
 * operations throw NotSupportedException.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class RecycleBinFile : ProjectItem, IFileItem
    {
        /// <summary>
        /// Every instance uses the same temp path, so constructing a second instance deletes and
        /// replaces the first one's shortcut.
        /// </summary>
        private readonly string _recycleBinFile;

        public RecycleBinFile(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher storageDispatcher) 
            : base(itemStateChangedNotifier, settings, storageDispatcher)
        {
            _recycleBinFile = Path.Combine(SpecialDirectoryProvider.GetTempPath(), "RecycleBin.lnk");

            if (File.Exists(_recycleBinFile))
                File.Delete(_recycleBinFile);

            RecycleBinLink.Create(_recycleBinFile);
        }

        public override bool IsSystem => true;

        /// <summary>
        /// Read from disk on each access.
        /// </summary>
        public long Size => new FileInfo(_recycleBinFile).Length;

        public override string GetDesiredName()
        {
            // The localized Recycle Bin resource with a .lnk extension, e.g. "Recycle Bin" becomes
            // "Recycle Bin.lnk".
            return Path.ChangeExtension(Resources.RecycleBin, "lnk");
        }
        public override bool IsDirectory => false;
        public override bool IsHidden => false;
        public override bool IsReadOnly => true;
        /// <summary>
        /// Timestamps are UTC values from the temp shortcut file.
        /// </summary>
        public override DateTime LastAccessTime => File.GetLastAccessTimeUtc(_recycleBinFile);
        public override DateTime LastWriteTime => File.GetLastWriteTimeUtc(_recycleBinFile);
        public override DateTime CreationTime => File.GetCreationTimeUtc(_recycleBinFile);
        /// <summary>
        /// Both states are fixed at Loaded, whatever happens in storage.
        /// </summary>
        protected override ProjectFileState CalculateState()
        {
            return ProjectFileState.Loaded;
        }

        protected override ProjectFileState CalculateChildrenState()
        {
            return ProjectFileState.Loaded;
        }

        public override void NotifyChanged(NotificationTrigger trigger)
        {
            // Every notification passes Guid.Empty as the id, together with the path, state and
            // trigger.
            _itemStateChangedNotifier.FileStateChanged(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileAdded(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileRemoved(Guid.Empty, FullPath, trigger, Shown);
        }

        /// <summary>
        /// Move, Rename, Delete and the attribute and time setters do nothing, so shell actions on
        /// this item leave it unchanged.
        /// </summary>
        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {
        }

        public override void Rename(string newTitle)
        {
        }

        /// <summary>
        /// Opens read-only and allows other readers. The caller owns the stream and must dispose
        /// it.
        /// </summary>
        public Stream GetStream()
        {
            return File.Open(_recycleBinFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public override void Delete()
        {
        }

        /// <summary>
        /// Replacing, reverting, downloading and fetching versions are not available for this item.
        /// </summary>
        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override void Download()
        {
            throw new NotSupportedException();
        }

        public override void SetIsHidden(bool value)
        {
        }

        public override void SetCreationTime(DateTime creation)
        {
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            throw new NotSupportedException();
        }
    }
}
