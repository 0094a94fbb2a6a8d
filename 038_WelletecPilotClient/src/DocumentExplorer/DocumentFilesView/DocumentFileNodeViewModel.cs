/*
 * Holds one file or folder row of a document's file list and keeps its size, modified time, icon,
 * sync state and published date current. When the storage returns a local path for the object,
 * values come from the file on disk and the storage's path info; otherwise they come from the body
 * file in the object's latest snapshot. The constructor fills everything once, and callers then
 * refresh the row through FileAdded, FileEdited, Removed and InvalidatePublishDate. Disk reads are
 * posted to the UI dispatcher, so their values arrive after the calling method has returned.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataModifier;
using System.Windows.Media;
using ProjectFileSelector = Welletec.Pilot.Core.ProjectFileSelector;


namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    public class DocumentFileNodeViewModel : ObjectNodeViewModel
    {
        private ProjectFileState _fileState;
        private ImageSource _fileIcon;
        private readonly IPilotStorage _storage;

        private long _size;
        private DateTime _modified;
        private DateTime _publishedDate;

        public DocumentFileNodeViewModel(IObject storageItem, IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null)
        {
            // Must be assigned before UpdateProperties runs, because IsMounted and the disk path
            // both call into the storage.
            _storage = _viewModelContext.PilotStorage;
            IsRemoved = false;
            UpdateProperties();
        }

        public override ImageSource Icon => _fileIcon;

        public ProjectFileState FileState
        {
            get { return _fileState; }
            set
            {
                _fileState = value;
                NotifyOfPropertyChange(nameof(FileState));
            }
        }

        public DateTime Modified
        {
            get { return _modified; }
            set
            {
                _modified = value;
                NotifyOfPropertyChange(nameof(Modified));
            }
        }

        public DateTime PublishedDate
        {
            get { return _publishedDate; }
            set
            {
                _publishedDate = value;
                NotifyOfPropertyChange(nameof(PublishedDate));
            }
        }

        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyOfPropertyChange(nameof(Size));
            }
        }

        public bool IsDirectory => _storageItem.IsProjectFolder();
        public bool IsRemoved { get; private set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Clears the removed flag and rereads size, time, state and icon from disk; nothing is
        /// refreshed if the storage has no path for the item.
        /// </summary>
        public void FileAdded()
        {
            IsRemoved = false;
            UpdatePropertiesFromDisk();
        }

        public void Removed(bool value)
        {
            IsRemoved = value;
        }

        public void FileEdited(string path)
        {
            UpdateFileProps(path);
        }

        public bool IsMounted()
        {
            // The item counts as mounted only when the storage gives a non-empty path for its Id.
            return !string.IsNullOrEmpty(_storage.GetStoragePath(_storageItem.Id));
        }

        public void InvalidatePublishDate()
        {
            // The local Modified time is converted to UTC so it can be compared with the relation
            // version times, just as UpdateFileProps does after a disk read.
            UpdatePublished(Modified.ToUniversalTime());
        }

        protected override void InvalidateProperties()
        {
            base.InvalidateProperties();
            UpdateProperties();
        }

        protected override void ClearCachedProperties()
        {
            base.ClearCachedProperties();

            _fileIcon = null;
            // Resets the state to the enum's zero value until UpdateState reads it again.
            _fileState = 0;
        }

        public override string Title
        {
            get
            {
                var pathInfo = GetPathInfo();
                // Uses the file name from the storage path when path info exists, so a mounted
                // file shows its on-disk name rather than the base title.
                return pathInfo != null ? Path.GetFileName(pathInfo.Path) : base.Title;
            }
        }

        internal void UpdateProperties()
        {
            if (IsMounted())
            {
                UpdatePropertiesFromDisk();
            }
            else
            {
                if (_storageItem.IsProjectFolder())
                {
                    _fileIcon = Icons.Instance.FolderIcon;
                    NotifyOfPropertyChange(nameof(Icon));
                }
                else
                {
                    // For an unmounted file the values come from the latest snapshot; if it has no
                    // body file, the previous size, time and icon are kept.
                    var f = ProjectFileSelector.GetProjectBodyFile(_storageItem.ActualFileSnapshot.Files);
                    if (f == null)
                    {
                        return;
                    }

                    UpdatePublished(f.Modified);
                    Modified = f.Modified;
                    Size = f.Size;
                    UpdateIcon(f.Name);

                }
            }
        }

        /// <summary>
        /// Sets PublishedDate to the version time of the relation that links this file to its
        /// parent's current version, or to DateTime.MinValue when that link is missing or was made
        /// from a different file version. Items that are not project files keep their old
        /// PublishedDate.
        /// </summary>
        private void UpdatePublished(DateTime fileVersion)
        {
            if(!_storageItem.IsProjectFile())
            {
                return;
            }

            // Reads the current FileState, so the result depends on UpdateState having run first.
            if (FileState == ProjectFileState.DeletedRemotely)
            {
                PublishedDate = DateTime.MinValue;
                return;
            }

            var parent = _storageItem.Parent;
            if (parent == null)
            {
                PublishedDate = DateTime.MinValue;
                return;
            }

            // The parent's current snapshot creation time identifies which ProjectFileVersion
            // relation from this item to the parent applies.
            var currentVersion = parent.ActualFileSnapshot.Created;
            var currentVersionRelation = _storageItem.Relations.FirstOrDefault(x =>
                x.Type == RelationType.ProjectFileVersion && x.VersionId == currentVersion && parent.Id == x.TargetId);

            // A missing relation is detected by an empty Id rather than by null.
            if (currentVersionRelation.Id == Guid.Empty)
            {
                PublishedDate = DateTime.MinValue;
                return;
            }

            // For a relation copied from another one, the source relation is looked up on this
            // item and a matching relation on the parent; First throws if either one is absent.
            if (currentVersionRelation.SourceRelationId != Guid.Empty)
            {
                var copiedRelation =
                    _storageItem.Relations.First(x => x.Id == currentVersionRelation.SourceRelationId);
                var parentRelation = parent.Relations.First(x => x.Id == copiedRelation.Id);

                if (parentRelation.VersionId == fileVersion)
                {
                    PublishedDate = copiedRelation.VersionId;
                    return;
                }

                PublishedDate = DateTime.MinValue;
                return;
            }


            var parentRelationId = currentVersionRelation.Id;
            // The times are compared by raw ticks, so a file whose write time is even one tick
            // later than the parent relation's version gives MinValue.
            var parentVersionTime = parent.Relations.First(x => x.Id == parentRelationId).VersionId.Ticks;
            if (parentVersionTime == fileVersion.Ticks)
            {
                PublishedDate = currentVersionRelation.VersionId;
                return;
            }

            PublishedDate = DateTime.MinValue;
        }

        /// <summary>
        /// Starts from the folder icon and replaces it with the file-type icon chosen by the name's
        /// extension. It is given the absolute path for disk items and the snapshot file name
        /// otherwise.
        /// </summary>
        private void UpdateIcon(string fileName)
        {
            _fileIcon = Icons.Instance.FolderIcon;
            if (_storageItem.IsProjectFile())
            {
                var fileDescription = FileTypeDescription.GetFileTypeDescription(fileName);
                _fileIcon = fileDescription.Icon;
            }
            NotifyOfPropertyChange(nameof(Icon));
        }

        private void UpdatePropertiesFromDisk()
        {
            var absolutePath = _storage.GetStoragePath(_storageItem.Id);
            if (string.IsNullOrEmpty(absolutePath))
            {
                return;
            }
            // The relative form is what UpdateFileProps and the storage's path info expect, while
            // the icon only needs the absolute path's extension.
            var relativePath = PathConverter.GetRelativePath(absolutePath, _storage);
            UpdateFileProps(relativePath);
            UpdateState(relativePath);
            UpdateIcon(absolutePath);
        }
        public PathInfo GetPathInfo()
        {
            var absolutePath = _storage.GetStoragePath(_storageItem.Id);
            if (string.IsNullOrEmpty(absolutePath))
            {
                return null;
            }
            var relativePath = PathConverter.GetRelativePath(absolutePath, _storage);
            return _storage.GetPathInfo(relativePath);
        }

        public void UpdateFileProps(string relativePath)
        {
            // Turns the relative path back into an absolute one; an empty result leaves every
            // property unchanged.
            var path = PathConverter.GetAbsolutePath(relativePath, _storage);
            if (string.IsNullOrEmpty(path))
                return;

            if (_storageItem.IsProjectFile())
            {
                try
                {
                    // BeginInvoke only queues the work, so the catch covers scheduling alone; the
                    // FileInfo read and property setters run later on the UI thread.
                    _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(new Action(() =>
                    {
                        var fileInfo = new FileInfo(path);
                        // If the file is gone, the old size and time are kept and the published
                        // date is not recomputed.
                        if (!fileInfo.Exists)
                            return;

                        Size = fileInfo.Length;
                        Modified = fileInfo.LastWriteTime;
                        // The published date is recomputed from the new write time so a local edit
                        // can change whether the file still matches its published version.
                        UpdatePublished(Modified.ToUniversalTime());
                    }));
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        public void UpdateState(string relativePath)
        {
            // If the storage knows nothing about the path, the previous FileState stays in place.
            var pathInfo = _storage.GetPathInfo(relativePath);
            if (pathInfo != null)
            {
                FileState = pathInfo.State;
            }
        }

        public override string ToString()
        {
            return $"SourceFileRow: Name:{Title} FileState:{FileState}";
        }
    }
}
