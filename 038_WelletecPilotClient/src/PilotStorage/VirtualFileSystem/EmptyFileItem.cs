/*
 * Represents a placeholder file that has a fixed name, reports size 0 and timestamps equal to the
 * current UTC time, and refuses almost every operation by throwing NotSupportedException. It can
 * appear in a listing, but it cannot be opened, moved, renamed, deleted, versioned or edited. Only
 * the add and remove notifications work. They pass Guid.Empty as the object id, together with the
 * item's FullPath, State and Shown flag.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Settings;
using GroupOperationResult = Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    class EmptyFileItem : ProjectItem, IFileItem
    {
        /// <summary>
        /// The only per-instance data; the constructor stores it unchecked and GetDesiredName
        /// returns it unchanged.
        /// </summary>
        private readonly string _name;
        public EmptyFileItem(string name, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher storageDispatcher) 
            : base(itemStateChangedNotifier, settings, storageDispatcher)
        {
            _name = name;
        }

        public override string GetDesiredName()
        {
            return _name;
        }

        public override bool IsDirectory
        {
            get { return false; }
        }

        public override bool IsHidden
        {
            get { return false; }
        }

        /// <summary>
        /// All three timestamps are computed on every read, so two reads of the same property can
        /// return different values.
        /// </summary>
        public override DateTime LastAccessTime
        {
            get { return DateTime.UtcNow; }
        }

        public override DateTime LastWriteTime
        {
            get { return DateTime.UtcNow; }
        }

        public override DateTime CreationTime
        {
            get { return DateTime.UtcNow; }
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

        public override GroupOperationResult.FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override void Download()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Content cannot be read even though Size reports 0, so callers must not treat an empty
        /// item as an openable stream.
        /// </summary>
        public Stream GetStream()
        {
            throw new NotSupportedException();
        }

        public long Size { get { return 0; } }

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

        /// <summary>
        /// Change notifications throw here, while add and remove notifications below go through, so
        /// only presence changes of this item can be announced.
        /// </summary>
        public override void NotifyChanged(NotificationTrigger trigger)
        {
            throw new NotSupportedException();
        }

        public override void NotifyAdded(NotificationTrigger trigger)
        {
            // Guid.Empty stands in for an object id because this item has no backing storage
            // object.
            _itemStateChangedNotifier.FileAdded(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileRemoved(Guid.Empty, FullPath, trigger, Shown);
        }

        /// <summary>
        /// Reading IsReadOnly throws, so any code that checks the read-only flag has to avoid this
        /// type.
        /// </summary>
        public override bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }
    }
}
