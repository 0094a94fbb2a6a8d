/*
 * Serves as the root folder of the virtual drive, whose children are the opened projects plus a
 * recycle bin entry. On construction it takes the opened projects from the repository, subscribes
 * to their notifications and hands them to the objects loader, whose callback turns each loaded
 * object into a ProjectFolder via AddProject. Any notification makes it drop child projects marked
 * deleted: it unsubscribes, removes and closes them, then deletes their synced file contents from
 * file storage on a background task. Path lookup walks name parts through nested folder items.
 * Changes to the root itself throw NotSupportedException, while version operations return empty
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.ProjectFiles.Queues;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public class DiskRoot : ProjectItem, IFolderItem, IObjectsListener
    {
        private readonly IVDriveProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        private readonly IPilotStorage _storage;
        private readonly IObjectsLoader _objectsLoader;
        private readonly ICommitQueue _commitQueue;
        private readonly IAwaitingForRestore _awaitingForRestore;
        private readonly IShellHelper _shellHelper;
        private readonly ITempFileStorage _tempFileStorage;
        private readonly IDownloadQueue _downloadQueue;
        private readonly ILoadedWatchdog _loadedWatchdog;
        /// <summary>
        /// Holds every child of the root; lookups, naming, hiding and close notifications from
        /// children all go through this one collection.
        /// </summary>
        private readonly ProjectItemCollection _children = new ProjectItemCollection(new AddIndexStrategy());
        
        public DiskRoot(
            IVDriveProjectionsRepository repository, 
            IFileStorage fileStorage,
            IPilotStorage storage,
            IObjectsLoader objectsLoader,
            ICommitQueue commitQueue,
            IAwaitingForRestore awaitingForRestore,
            IShellHelper shellHelper,
            ILoadedWatchdog loadedWatchdog,
            ITempFileStorage tempFileStorage,
            IDownloadQueue downloadQueue)
        : base(shellHelper)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _storage = storage;
            _objectsLoader = objectsLoader;
            _commitQueue = commitQueue;
            _awaitingForRestore = awaitingForRestore;
            _shellHelper = shellHelper;
            _tempFileStorage = tempFileStorage;
            _downloadQueue = downloadQueue;
            _loadedWatchdog = loadedWatchdog;
            // The root subscribes as listener for all opened projects before loading them, and
            // each object the loader reports becomes a project folder through AddProject.
            var openedProjects = repository.GetOpenedProjects();
            repository.Subscribe(openedProjects, this);
            objectsLoader.Load(openedProjects, loaded =>
            {
                foreach (var obj in loaded)
                {
                    AddProject(obj.Source);
                }
            });
            // The recycle bin entry is parented to the root like the projects, but it is not a
            // StoredProjectItem, so Notify never removes it.
            _children.Add(new RecycleBinFile(shellHelper) { Parent = this });
        }

        public bool IsRoot
        {
            get { return true; }
        }

        public void OnChildClosed(ProjectItem projectItem)
        {
            _children.OnClosed(projectItem);
        }

        public IEnumerable<ProjectItem> Children
        {
            // Returns a copy, so callers such as Notify can remove children while iterating over
            // the result.
            get { return _children.All().ToList(); }    
        }

        public bool IsEmpty 
        {
            // Builds the whole copy only to test whether any element exists.
            get { return !Children.Any(); }
        }

        public override string GetDesiredName()
        {
            // An empty name makes child paths start at the child itself: ProjectItem.FullPath
            // returns the parent path when Name is empty, so a project "P" gets path "P" rather
            // than a rooted one.
            return string.Empty;
        }

        public override bool IsDirectory
        {
            get { return true; }
        }

        public override bool IsHidden
        {
            get { return false; }
        }

        public override DateTime LastAccessTime
        {
            // All three timestamps report the current UTC time on each read; the matching setters
            // below ignore their values.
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

        /// <summary>
        /// Fetches the repository's copy of the object by id rather than using the passed object,
        /// subscribes to that project, sets Parent before the item joins the collection, and only
        /// then reports the id to the loaded watchdog.
        /// </summary>
        public void AddProject(NObject obj)
        {
            var item = CreateProjectFolder(_repository.GetObject(obj.Id));
            _repository.Subscribe(new[] { obj.Id }, this);
            item.Parent = this;
            _children.Add(item);
            _loadedWatchdog.OnItemLoaded(item.StorageItem.Id);
        }

        /// <summary>
        /// Order matters: the project is unsubscribed, taken out of the children and closed in the
        /// repository first, so it is gone from the tree before its file contents are deleted. The
        /// cast below expects the project to be a ProjectFolder.
        /// </summary>
        public void RemoveProject(StoredProjectItem project)
        {
            _repository.Unsubscribe(new[] { project.StorageItem.Id }, this);
            _children.Remove(project);
            _repository.CloseProject(project.StorageItem.Source.Id);

            // LongRunning hints the scheduler to give this work its own thread; the task is not
            // awaited, so RemoveProject returns before any file is deleted and the caller never
            // sees failures.
            Task.Factory.StartNew(() =>
            {
                var filesGuids = CollectFilesToDelete((ProjectFolder)project);

                foreach (var guid in filesGuids)
                {
                    _fileStorage.Delete(guid);
                }
            }, TaskCreationOptions.LongRunning);
        }

        public ProjectItem GetItemByName(string name)
        {
            return _children[name];
        }

        public string GetChildName(ProjectItem projectItem)
        {
            return _children.GetName(projectItem);
        }

        public void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle)
        {
            _children.InvalidateName(projectItem, ignoreOpenedHandle);
        }

        public ProjectItem GetProjectItemByPath(string[] nameParts)
        {
            // Example: ["P", "Docs", "a.txt"] looks up "P" in the root, "Docs" in P and returns
            // "a.txt" from Docs. An empty array, a missing name or a non-folder in the middle of
            // the path all return null.
            var queue = new Queue<string>(nameParts);
            IFolderItem root = this;
            while (queue.Count > 0)
            {
                var name = queue.Dequeue();
                var item = root.GetItemByName(name);
                if (item == null)
                {
                    return null;
                }
                if (queue.Count == 0)
                {
                    return item;
                }

                root = item as IFolderItem;
                if (root == null)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The explicit interface members are reachable only through IFolderItem, as used by
        /// ProjectItem.SetParent and SetHideFlag.
        /// </summary>
        void IFolderItem.AddChild(ProjectItem child)
        {
            _children.Add(child);
        }

        void IFolderItem.RemoveChild(ProjectItem child)
        {
            _children.Remove(child);
        }

        void IFolderItem.HideChild(ProjectItem child)
        {
            _children.Hide(child);
        }

        /// <summary>
        /// The secret item is removed, then reloaded by its id; each object the loader reports is
        /// added again as a normal project folder through AddProject, which also resubscribes it.
        /// </summary>
        public void ReloadSecretItem(SecretItem secretItem)
        {
            _children.Remove(secretItem);
            _objectsLoader.Load(new[] { secretItem.StorageItem.Id }, loaded => 
            {
                foreach (var obj in loaded)
                {
                    AddProject(obj.Source);
                }
            });    
        }

        /// <summary>
        /// The root cannot be moved, renamed, deleted, replaced, reverted or hidden.
        /// </summary>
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

        /// <summary>
        /// There is nothing to download for the root, so this does nothing.
        /// </summary>
        public override void Download()
        {
        }

        public override void SetIsHidden(bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an empty result because the root itself has no content to discard or update.
        /// </summary>
        public override FileOperationResult Discard(bool forcibly)
        {
            return new FileOperationResult();
        }

        /// <summary>
        /// The time setters are no-ops since the root's timestamps are always computed as the
        /// current time.
        /// </summary>
        public override void SetCreationTime(DateTime creation)
        {
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult();
        }

        /// <summary>
        /// The ids and notification type are ignored: any notification triggers a full scan of the
        /// children for stored projects whose IsDeleted is set.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var storedProjects = Children.Where(x => x is StoredProjectItem && ((StoredProjectItem) x).IsDeleted).ToList();
            foreach (var storedProject in storedProjects)
            {
                RemoveProject((StoredProjectItem)storedProject);
            }
        }

        private static HashSet<Guid> CollectFilesToDelete(ProjectFolder projectFolder)
        {
            // A set, so ids shared between a file's current versions and its snapshots are deleted
            // only once.
            var filesGuids = new HashSet<Guid>();

            CollectFilesToDeleteRecursive(projectFolder, filesGuids);

            return filesGuids;
        }

        /// <summary>
        /// Only files in the Synced state contribute, adding the ids of their current files and of
        /// every file in every snapshot; files in other states keep their contents. Folders recurse
        /// into their children, and any other item adds nothing.
        /// </summary>
        private static void CollectFilesToDeleteRecursive(ProjectItem storedItem, HashSet<Guid> filesGuids)
        {
            var storedFile = storedItem as ProjectFile;
            if (storedFile != null && storedFile.StorageItem.SynchronizationState == SynchronizationState.Synced)
            {
                filesGuids.UnionWith(storedFile.StorageItem.Files.Select(f => f.Id));
                filesGuids.UnionWith(storedFile.StorageItem.FilesSnapshots.SelectMany(s => s.Files).Select(f => f.Id));
                return;
            }

            var storedFolder = storedItem as ProjectFolder;
            if (storedFolder != null)
            {
                foreach (var child in storedFolder.Children)
                {
                    CollectFilesToDeleteRecursive(child, filesGuids);
                }
            }
        }

        private ProjectFolder CreateProjectFolder(IObject obj)
        {
            // Hands every shared service to the new folder; note that the argument order here
            // differs from DiskRoot's own constructor.
            var projectFolder = new ProjectFolder(obj, _repository, _fileStorage, _storage, _objectsLoader, _commitQueue, _loadedWatchdog, _awaitingForRestore, _shellHelper, _tempFileStorage, _downloadQueue);
            return projectFolder;
        }
    }
}
