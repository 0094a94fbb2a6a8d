/*
 * Presents a hidden pilot object as a project file system entry that is never a directory and
 * always hidden. Besides the person subscription made by the base constructor, it subscribes to
 * notifications for its own object id, and on invalidation asks its parent folder to reload it. It
 * has no desired name and reports DateTime.MinValue for every timestamp. Each file, version and
 * attribute operation does nothing or returns an empty FileOperationResult.
 */
using System;
using Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;


namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    /// <summary>
    /// Элемент ProjectFileSystem, для представления скрытых сущностей пилота,
    /// которые не должны отобразится в ПФС
    /// </summary>
    /// <remarks>
    /// Пример - ревизии документов.
    /// </remarks>
    public class SecretItem : StoredProjectItem
    {
        public SecretItem(IObject storageItem, IVDriveProjectionsRepository repository, IPilotStorage storage, IShellHelper shellHelper)
            : base(storageItem, repository, storage, shellHelper)
        {
            // Without this subscription the inherited Notify for object ids would never be called
            // for this item, so changes to the hidden object would not reach Invalidate.
            repository.Subscribe(new[] { storageItem.Id }, this);
        }

        protected override void Invalidate()
        {
            // Replaces the base Invalidate entirely, so no hide flags or name are recomputed here;
            // the parent folder reloads the item instead.
            Parent.ReloadSecretItem(this);
        }

        public override bool IsDirectory
        {
            get { return false; }
        }

        public override bool IsHidden
        {
            get { return true; }
        }

        public override string GetDesiredName()
        {
            // Null instead of the name the base class computes from the storage object's source
            // and type.
            return null;
        }

        public override DateTime LastAccessTime
        {
            get { return DateTime.MinValue; }
        }

        public override DateTime LastWriteTime
        {
            get { return DateTime.MinValue; }
        }

        public override DateTime CreationTime
        {
            get { return DateTime.MinValue; }
        }

        public override void ReplaceWith(ProjectItem item)
        {
            return;
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override void Download()
        {
        }

        /// <summary>
        /// The value is ignored, so IsHidden keeps returning true.
        /// </summary>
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
    }
}
