/*
 * Joins two sources into one file item. A ProjectItem supplies the name, directory and hidden
 * flags, timestamps, read-only state and notifications, and an IFileItem supplies the content
 * stream and size. Every attribute setter, version fetch, discard, move, rename, replace, revert
 * and download throws NotSupportedException, while Delete silently does nothing. Notifications are
 * forwarded to the wrapped project item rather than raised by the wrapper itself.
 */
using System;
using System.IO;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    class ProjectFileWrapper : ProjectItem, IFileItem
    {
        /// <summary>
        /// Source of metadata and notifications; the constructor does not check it for null, so a
        /// null argument fails on the first property read.
        /// </summary>
        private readonly ProjectItem _projectItem;
        /// <summary>
        /// Source of content only; GetStream and Size delegate to it unchanged.
        /// </summary>
        private readonly IFileItem _fileItem;

        public ProjectFileWrapper(ProjectItem projectItem, IFileItem fileItem, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings)
            : base(itemStateChangedNotifier, settings)
        {
            _projectItem = projectItem;
            _fileItem = fileItem;
        }

        public override string GetDesiredName()
        {
            return _projectItem.GetDesiredName();
        }

        public override bool IsDirectory
        {
            get { return _projectItem.IsDirectory; }
        }

        public override bool IsHidden
        {
            get { return _projectItem.IsHidden; }
        }

        public override DateTime LastAccessTime
        {
            get { return _projectItem.LastAccessTime; }
        }

        public override DateTime LastWriteTime
        {
            get { return _projectItem.LastWriteTime; }
        }

        public override DateTime CreationTime
        {
            get { return _projectItem.CreationTime; }
        }

        public Stream GetStream()
        {
            return _fileItem.GetStream();
        }

        public long Size { get { return _fileItem.Size; } }

        public override bool IsReadOnly
        {
            get { return _projectItem.IsReadOnly; }
        }

        /// <summary>
        /// Unlike the other mutators, Delete does not throw: the call is accepted and both wrapped
        /// objects are left untouched.
        /// </summary>
        public override void Delete()
        {
        }

        /// <summary>
        /// All three notification overrides forward to the wrapped project item, which raises the
        /// event with its own data.
        /// </summary>
        protected internal override void NotifyChanged(NotificationTrigger trigger)
        {
            _projectItem.NotifyChanged(trigger);
        }

        protected internal override void NotifyAdded(NotificationTrigger trigger)
        {
            _projectItem.NotifyAdded(trigger);
        }

        protected internal override void NotifyRemoved(NotificationTrigger trigger)
        {
            _projectItem.NotifyRemoved(trigger);
        }

        /// <summary>
        /// Attribute setters throw because the wrapper has no state of its own to change and does
        /// not pass writes to either wrapped object.
        /// </summary>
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

        public override GroupOperationResult.FileOperationResult Discard(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult GetLatestVersion(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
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

        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override void Download()
        {
            throw new NotSupportedException();
        }
    }
}
