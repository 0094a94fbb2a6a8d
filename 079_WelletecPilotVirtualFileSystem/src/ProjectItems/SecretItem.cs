using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public class SecretItem : StoredProjectItem
    {
        public SecretItem(IObject storageItem, IVDriveProjectionsRepository repository, IProjectItemStateChangedNotifier itemStateChangedNotifier,
            IStorageSettings settings, IFileStorage fileStorage, IContextThreadDispatcher dispatcher) : base(storageItem, repository, itemStateChangedNotifier, settings, fileStorage, dispatcher)
        {
            // Without this subscription the base Notify would never run, and the item would not be
            // reloaded when its object changes.
            repository.Subscribe(new []{ storageItem.Id }, this);
        }

        /// <summary>
        /// Replaces the base visibility and name refresh. The parent's ReloadSecretItem is expected
        /// to discard this instance and build a new item from the reloaded object.
        /// </summary>
        protected override void Invalidate()
        {
            Parent.ReloadSecretItem(this);
        }

        public override bool IsDirectory => false;

        public override bool IsHidden => true;

        /// <summary>
        /// A null desired name leaves naming of this hidden entry to the parent collection.
        /// </summary>
        public override string GetDesiredName()
        {
            return null;
        }

        public override DateTime LastAccessTime => DateTime.MinValue;

        public override DateTime LastWriteTime => DateTime.MinValue;

        public override DateTime CreationTime => DateTime.MinValue;

        public override void ReplaceWith(ProjectItem item)
        {
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override void Download()
        {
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

        public override void NotifyAdded(NotificationTrigger trigger)
        {
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
        }

        public override void NotifyChanged(NotificationTrigger trigger)
        {
        }
    }
}
