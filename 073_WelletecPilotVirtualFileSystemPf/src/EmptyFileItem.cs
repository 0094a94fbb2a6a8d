using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// A placeholder file with a fixed name and no content, which keeps an open handle of the
    /// Pismo drive after its item was replaced. Size is always 0; every operation but naming and
    /// add or remove notification throws NotSupportedException.
    /// </summary>
    public class EmptyFileItem : ProjectItem, IFileItem
    {
        private readonly string _name;

        public EmptyFileItem(string name, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(itemStateChangedNotifier, settings, storageDispatcher)
        {
            _name = name;
        }

        public override string GetDesiredName()
        {
            return _name;
        }

        public override bool IsDirectory => false;

        public override bool IsHidden => false;

        public override bool IsReadOnly => false;

        /// <summary>
        /// Times are read on each access, so they change from call to call.
        /// </summary>
        public override DateTime LastAccessTime => DateTime.UtcNow;

        public override DateTime LastWriteTime => DateTime.UtcNow;

        public override DateTime CreationTime => DateTime.UtcNow;

        public long Size => 0;

        public Stream GetStream()
        {
            throw new NotSupportedException();
        }

        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {
            throw new NotSupportedException();
        }

        public override void Rename(string newTitle)
        {
            throw new NotSupportedException();
        }

        public override void Delete()
        {
            throw new NotSupportedException();
        }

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
            throw new NotSupportedException();
        }

        public override void SetCreationTime(DateTime creation)
        {
            throw new NotSupportedException();
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
            throw new NotSupportedException();
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
            throw new NotSupportedException();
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

        public override void NotifyChanged(NotificationTrigger trigger)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Guid.Empty is passed because this item has no stored object behind it.
        /// </summary>
        public override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileAdded(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileRemoved(Guid.Empty, FullPath, trigger, Shown);
        }
    }
}
