using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// A temporary file (an editor's scratch or backup file) on the drive: a plain local file that
    /// the temp file storage keeps, never sent to the server.
    /// </summary>
    public class TempFile : ProjectItem, IFileItem
    {
        private readonly ITempFileStorage _tempFileStorage;

        private string _name;

        public TempFile(string name, string localPath, ITempFileStorage tempFileStorage,
            IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(itemStateChangedNotifier, settings, storageDispatcher)
        {
            _name = name;
            LocalPath = localPath;
            _tempFileStorage = tempFileStorage;
            InvalidateState(NotificationTrigger.Loading);
        }

        /// <summary>
        /// Where the content lies on the local disk.
        /// </summary>
        public string LocalPath { get; set; }

        public override string GetDesiredName()
        {
            return _name;
        }

        public override bool IsDirectory => false;

        public override bool IsHidden => _tempFileStorage.GetIsHidden(this);

        public override bool IsReadOnly => false;

        public Stream GetStream()
        {
            return new FileStream(LocalPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public long Size => File.Exists(LocalPath) ? new FileInfo(LocalPath).Length : 0;

        public override DateTime LastAccessTime => File.GetLastAccessTimeUtc(LocalPath);

        public override DateTime LastWriteTime => File.GetLastWriteTimeUtc(LocalPath);

        public override DateTime CreationTime => File.GetCreationTimeUtc(LocalPath);

        public override void SetCreationTime(DateTime creation)
        {
            File.SetCreationTimeUtc(LocalPath, creation);
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
            File.SetLastAccessTimeUtc(LocalPath, accessed);
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
            File.SetLastWriteTimeUtc(LocalPath, modifed);
        }

        public override void SetIsHidden(bool value)
        {
            _tempFileStorage.SetIsHidden(this, value);
        }

        public override void Rename(string newTitle)
        {
            _name = _tempFileStorage.Rename(this, newTitle);
            Parent?.InvalidateName(this, true);
        }

        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {
            _name = _tempFileStorage.Move(this, newName, oldParent, newParent);
            SetParent(newParent);
        }

        public override void Delete()
        {
            _tempFileStorage.Delete(this, Parent);
        }

        public override void ReplaceWith(ProjectItem item)
        {
            if (!(item is IFileItem source))
                throw new NotSupportedException();
            using (var from = source.GetStream())
            using (var to = GetStream())
            {
                to.SetLength(0);
                from.CopyTo(to);
            }
        }

        protected override ProjectFileState CalculateState()
        {
            return ProjectFileState.Temp;
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            return new FileOperationResult();
        }

        public override void Download()
        {
        }

        public override void NotifyChanged(NotificationTrigger trigger)
        {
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
    }
}
