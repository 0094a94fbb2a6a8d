/*
 * Maps mounted projects from the repository into an in-memory tree of project items rooted at a
 * DiskRoot, and turns shell actions on paths (create, commit, revert, discard, download, version
 * switch, sharing, history, unmount) into operations on that tree. Each bulk action resolves the
 * paths to items, runs an action delegate on every item, and gathers the items it could not settle
 * in a FileOperationResult. Those leftovers go to UnresolvedProjectItemsValidationTask together
 * with a validation delegate, which shows a dialog and answers through an
 * IValidationCompleteToken. Mounting can queue a path to reveal in _awaitingForShowing, which
 * OnItemLoaded consumes once the target item has loaded. Dispose shuts down the commit, restore
 * and download queues and then disposes every item of the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Welletec.Pilot.Client.Dialogs.ActionDialogs;
using Welletec.Pilot.Client.Dialogs.BusyFileDialog;
using Welletec.Pilot.Client.Dialogs.OpenFilesPanel;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Dialogs.VersionSelector;
using Welletec.Pilot.Client.ProjectFiles.Queues;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectFiles
{
    /// <summary>
    /// Контроллер, управляющий примонтированными проектами.
    /// Создает, удаляет и следит за проэкциями объектов.
    /// Создает, удаляет и следит за состояниями проэкций объектов.
    /// </summary>
    internal class ProjectItemsController : IProjectItemsController, IDisposable, ILoadedWatchdog
    {
        /// <summary>
        /// Services given to the constructor; most are also passed to DiskRoot and to each
        /// ProjectFolder built by CreateProjectFolder, so tree items work against the same
        /// repository, storage and queues as the controller.
        /// </summary>
        private readonly IPilotStorage _storage;
        private readonly IVDriveProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        private readonly IFileLoadOperationFactory _fileLoadOperationFactory;
        private readonly IObjectsLoader _objectsLoader;
        private readonly IDialogService _dialogService;
        private readonly IOpenedFilesMonitor _openedFilesMonitor;
        private readonly IShellHelper _shellHelper;

        // закэшированная ссылка на папку проектов
        private readonly DiskRoot _diskRoot;

        /// <summary>
        /// Non-null while a delayed balloon is pending; RaiseProjectFilesNotification uses it to
        /// drop further notifications until the timer fires and clears it.
        /// </summary>
        private Timer _projectFilesNotificator;

        /// <summary>
        /// Shared with the tree: CreateProjectFile and CommitFile put files on the commit queue,
        /// DownloadFile on the download queue; all three queues are disposed in Dispose.
        /// </summary>
        private readonly ICommitQueue _commitQueue;
        private readonly IDownloadQueue _downloadQueue;
        private readonly IAwaitingForRestore _awaitingForRestore;
        private readonly ITempFileStorage _tempFileStorage;
        /// <summary>
        /// Keyed by the first id of a path to reveal. MountObject adds an entry for a project that
        /// is not open yet, and OnItemLoaded removes it when an item with that id reports loaded,
        /// so each entry is used once.
        /// </summary>
        private readonly Dictionary<Guid, AwaitedForShowing> _awaitingForShowing;

        public ProjectItemsController(IPilotStorage storage, IVDriveProjectionsRepository repository,
            IFileStorage fileStorage, IFileLoadOperationFactory fileLoadOperationFactory,
            IObjectsLoader objectsLoader, IDialogService dialogService,
            IOpenedFilesMonitor openedFilesMonitor, IShellHelper shellHelper,
            ICommitQueue commitQueue, IAwaitingForRestore awaitingForRestore, IDownloadQueue downloadQueue,
            ITempFileStorage tempFileStorage)
        {
            _storage = storage;
            _repository = repository;
            _fileStorage = fileStorage;
            _fileLoadOperationFactory = fileLoadOperationFactory;
            _objectsLoader = objectsLoader;
            _dialogService = dialogService;
            _openedFilesMonitor = openedFilesMonitor;
            _shellHelper = shellHelper;
            _commitQueue = commitQueue;
            _awaitingForRestore = awaitingForRestore;
            _downloadQueue = downloadQueue;
            _tempFileStorage = tempFileStorage;
            _awaitingForShowing = new Dictionary<Guid, AwaitedForShowing>();

            // The controller passes itself to DiskRoot, so tree items can call back into it.
            _diskRoot = new DiskRoot(repository, fileStorage, storage, objectsLoader, commitQueue, awaitingForRestore,
                shellHelper, this, tempFileStorage, _downloadQueue);
        }

        public IAwaitingForRestore AwaitingForRestore { get { return _awaitingForRestore; } }

        /// <summary>
        /// Показывает примонтированный проект (если надо) и монтирует тега проекта
        /// </summary>
        /// <param name="obj">тег проекта</param>
        /// <param name="pathToShow">путь проекта к открываемой проекции</param>
        public void MountObject(NObject obj, List<Guid> pathToShow)
        {
            // If the project is already open, nothing is mounted and the path, when given, is
            // revealed right away. Otherwise the path is queued under its first id before
            // OpenProject and AddProject run, so a load reported during or after those calls can
            // already find the entry.
            var openedProjects = _repository.GetOpenedProjects();

            if (openedProjects.Contains(obj.Id))
            {
                if (pathToShow != null)
                {
                    ShowMountedObject(pathToShow);
                }
                return;
            }
            // When the same first id is already pending, the earlier path is kept and this one is
            // dropped.
            if(pathToShow != null && !_awaitingForShowing.Keys.Contains(pathToShow.First()))
            {
                _awaitingForShowing.Add(pathToShow.First(), new AwaitedForShowing(pathToShow));
            }
            _repository.OpenProject(obj.Id);
            _diskRoot.AddProject(obj);
        }

        private void ShowMountedObject(IEnumerable<Guid> pathToShow)
        {
            // A null result, meaning the path could not be resolved, shows nothing. A folder is
            // opened in the file explorer; a file is shown with its containing folder and
            // selected.
            var itemToShow = GetItemToShow(pathToShow);
            if (itemToShow == null)
                return;

            var absoliteItemPath = PathConverter.GetProjectItemAbsolutePath(itemToShow, _storage);
            var isDirecory = itemToShow is IFolderItem;

            if (isDirecory)
            {
                _dialogService.OpenFolderInExplorer(absoliteItemPath);
                return;
            }

            _dialogService.ShowAndSelectProjectFile(absoliteItemPath);
            
        }

        private ProjectItem GetItemToShow(IEnumerable<Guid> pathToShow)
        {
            // The stack pops the last element first, so pathToShow is read from its end: for [c,
            // b, a] the code looks for a under the root, then b under a, then c under b, making
            // the first element the target and the last the outermost project.
            var stack = new Stack<Guid>(pathToShow);

            IFolderItem currentParent = _diskRoot;
            ProjectItem currentItem = null;

            // Stops early when an intermediate id is not found or resolves to a file; the result
            // is then null or the deepest item reached, and ShowMountedObject ignores a null
            // result.
            while (stack.Any() && currentParent != null)
            {
                var currentItemId = stack.Pop();
                // Only StoredProjectItem children can match; other children are passed over.
                currentItem = currentParent.Children.FirstOrDefault(x => x is StoredProjectItem && (((StoredProjectItem)x).StorageItem.Id == currentItemId));
                // A file or a missing child gives null here, which ends the loop on the next
                // check.
                currentParent = currentItem as IFolderItem;
            }

            return currentItem;
        }
      

        public ProjectItem GetProjectItemByPath(string[] pathParts)
        {
            // A null or empty path denotes the root itself.
            if (pathParts == null || !pathParts.Any())
            {
                return _diskRoot;
            }
            return _diskRoot.GetProjectItemByPath(pathParts);
        }

        /// <summary>
        /// Debounces: the first call starts a 1200 ms timer and later calls return while it is
        /// pending, so only the title and message of the first call in that window are shown.
        /// </summary>
        public void RaiseProjectFilesNotification(string title, string message)
        {
            if (_projectFilesNotificator != null)
            {
                return;
            }

            // System.Timers.Timer repeats by default, so the handler stops it itself and clears
            // the field, which lets the next call start a new timer.
            _projectFilesNotificator = new Timer { Interval = 1200 };
            _projectFilesNotificator.Elapsed += (s, a) =>
            {
                _projectFilesNotificator.Stop();
                _projectFilesNotificator = null;
                _dialogService.ShowBaloon(title, message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            };
            _projectFilesNotificator.Start();
        }

        public ProjectItem CreateFolder(IFolderItem parent, string name)
        {
            // Any parent that is not a ProjectFolder throws NotSupportedException.
            var parentProjectItem = parent as ProjectFolder;
            if (parentProjectItem == null)
            {
                throw new NotSupportedException();
            }

            // The id is made here so the new object can be read back from the repository after
            // Apply; the new folder takes its secret flag from the parent.
            var newFolderId = Guid.NewGuid();
            var modifier = _repository.NewModifier();
            modifier.CreateProjectFolder(newFolderId, parentProjectItem.StorageItem.Id, name)
                .SetIsSecret(parentProjectItem.StorageItem.IsSecret);
            modifier.Apply();

            // After Apply the object is read back, wrapped, and linked both ways: Parent on the
            // child and AddChild on the parent.
            var createdFolder = _repository.GetObject(newFolderId);
            var createdFolderProjectItem = CreateProjectFolder(createdFolder);
            createdFolderProjectItem.Parent = parentProjectItem;
            parentProjectItem.AddChild(createdFolderProjectItem);

            return createdFolderProjectItem;
        }

        /// <summary>
        /// Builds a folder item with the same dependency set the root received, so items created at
        /// run time behave like loaded ones.
        /// </summary>
        private ProjectFolder CreateProjectFolder(IObject obj)
        {
            return  new ProjectFolder(obj, _repository, _fileStorage, _storage, 
                _objectsLoader, _commitQueue, this, _awaitingForRestore, _shellHelper,
                _tempFileStorage, _downloadQueue);
        }

        public ProjectItem CreateFile(IFolderItem parent, string filename)
        {
            var parentProjectItem = parent as ProjectFolder;
            if (parentProjectItem == null)
            {
                throw new NotSupportedException();
            }

            // Names that TempFile.IsTempFileName recognizes go to the temp file storage instead of
            // the repository; both branches keep only the last segment of filename.
            if (!TempFile.IsTempFileName(filename))
                return CreateProjectFile(parentProjectItem, Path.GetFileName(filename));
            else
                return _tempFileStorage.Create(Path.GetFileName(filename), parentProjectItem); 
        }

        /// <summary>
        /// Like CreateFolder, but the new file is also marked with OnWriteActivity and put on the
        /// commit queue at once, so creating a file already schedules its commit.
        /// </summary>
        private ProjectFile CreateProjectFile(ProjectFolder parent, string filename)
        {
            var newFileId = Guid.NewGuid();
            var modifier = _repository.NewModifier();
            modifier.CreateProjectFile(newFileId, parent.StorageItem.Id, filename)
                .SetIsSecret(parent.StorageItem.IsSecret);
            modifier.Apply();

            var createdFile = _repository.GetObject(newFileId);
            var createdFileProjectItem = new ProjectFile(createdFile, _repository, _fileStorage, _storage, _shellHelper, _downloadQueue);
            createdFileProjectItem.OnWriteActivity();
            createdFileProjectItem.Parent = parent;
            parent.AddChild(createdFileProjectItem);

            _commitQueue.Enqueue(createdFileProjectItem);
            return createdFileProjectItem;
        }

        /// <summary>
        /// Visits only children in Added or Modified state and recurses into such folders;
        /// unchanged children and everything under them are skipped. Children with IsDirectory are
        /// cast to ProjectFolder and the rest to ProjectFile, so a folder must hold only these two
        /// kinds.
        /// </summary>
        private GroupOperationResult.FileOperationResult CommitFolder(ProjectFolder projectFolder, bool forcibly)
        {
            var result = new GroupOperationResult.FileOperationResult();
            var modifedProjectItems = projectFolder.Children
                    .Where(child => child.State == ProjectFileState.Added ||
                    child.State == ProjectFileState.Modified);

            foreach (var item in modifedProjectItems)
            {
                var commitResult = item.IsDirectory ? CommitFolder((ProjectFolder)item, forcibly) : CommitFile((ProjectFile)item, forcibly);
                if (commitResult.HasUnresolved)
                {
                    result.AddUnresolved(commitResult.Unresolved);
                }
            }

            return result;
        }

        private GroupOperationResult.FileOperationResult CommitFile(ProjectFile projectFile, bool forcibly)
        {
            var result = new GroupOperationResult.FileOperationResult();
            // An outdated file is enqueued only when forced; otherwise it comes back unresolved so
            // the validation step can ask whether to replace the server version.
            if (!projectFile.IsCurrentFileOutdated || forcibly)
            {
                _commitQueue.Enqueue(projectFile);
            }
            else
            {
                result.AddUnresolved(projectFile);
            }
            return result;
        }

        /// <summary>
        /// Можно ли данную примонтированную папку открепить от хранилища и удалить.
        /// Папка не может быть откреплена, если она или какие-либо документы 
        /// внутри неё имеют локальные изменения или открытые файлы.
        /// Игнорирует наличие открытых файлов, если 'forcibly' равняется true.
        /// </summary>
        /// <param name="folderToUnmount">Примонтированная папка, которую требуется открепить.</param>
        /// <param name="forcibly">Проигнорировать наличие открытых файлов.</param>
        /// <returns>true, если папку можно открепить, false в противном случае.</returns>
        private bool CanUnmount(ProjectFolder folderToUnmount, bool forcibly)
        {
            // Local changes are checked first and refuse the unmount whatever forcibly is;
            // forcibly only lifts the open-file check.
            if (HasModifiedFiles(folderToUnmount))
            {
                return false;
            }

            return forcibly || !HasOpenFilesInside(folderToUnmount);
        }

        /// <summary>
        /// Прокомитить отредактрованный файлы при перетаскивании их на диск Pilot
        /// </summary>
        /// <param name="filenames">Имена файлов</param>
        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            // Items that are neither ProjectFile nor ProjectFolder give an empty result and count
            // as settled. Only CommitFile adds unresolved items, so every leftover is a file,
            // which is why ValidateFileCommit can cast to ProjectFile.
            Func<ProjectItem, bool, GroupOperationResult.FileOperationResult> commitAction = (x, forcibly) =>
            {
                var result = new GroupOperationResult.FileOperationResult();
                var file = x as ProjectFile;
                if (file != null)
                {
                    result = CommitFile(file, forcibly);
                }
                var folder = x as ProjectFolder;
                if (folder != null)
                {
                    result = CommitFolder(folder, forcibly);
                }
                return result;
            };

            ProcessFiles(filenames, (x, forcibly) => commitAction(x, forcibly), ValidateFileCommit);
        }

        /// <summary>
        /// Открепить объект от хранилища.  
        /// </summary>
        /// <param name="objectToUnmount">Открепляемый объект</param>
        /// <param name="unmountCompleteToken">Токен завершения открепления объекта</param>
        public void UnmountObject(NObject objectToUnmount, IValidationCompleteToken unmountCompleteToken)
        {
            var openedProjects = _repository.GetOpenedProjects();
            // Loads the path to the root for each opened project, then collects the mounted root
            // folders whose path contains the object being unmounted.
            PathToRootLoader.Load(_objectsLoader, openedProjects, pathsToRoot =>
            {
                var rootFolders = _diskRoot.Children.OfType<StoredProjectItem>().ToList();
                var foldersToTest = new List<StoredProjectItem>();
                foreach (var path in pathsToRoot)
                {
                    var rootToTest = path.Path.Any(x => x.Id == objectToUnmount.Id);
                    if (rootToTest)
                    {
                        // If no root folder matches path.StartId, nothing is added for this path.
                        var host = rootFolders.FirstOrDefault(x => x.StorageItem.Id == path.StartId);
                        if (host != null)
                            foldersToTest.Add(host);
                    }
                }
                
                if (foldersToTest.Any())
                {
                    // Folders are handed over by FullPath and resolved back to items inside
                    // UnmountObjectsCore; with no match, the token is accepted at once so the
                    // waiting operation can go on.
                    UnmountObjectsCore(foldersToTest.Select(x => x.FullPath).ToList(), unmountCompleteToken);
                }
                else
                {
                    unmountCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                }
            });

            return;
        }

        /// <summary>
        /// Открепить проект от хранилища.
        /// Сначала проект будет протестирован
        /// на ходу открапливания появится диалоговое окно,
        /// которое скажет о том,что этот проект неоткрепляемый
        /// </summary>
        /// <param name="fileNames">Имя файла</param>
        public void UnmountProjectFiles(IEnumerable<string> fileNames)
        {
            
            // No token is passed, so completion only shows the warning for skipped items and
            // answers nobody.
            UnmountObjectsCore(fileNames, null);
        }

        private void UnmountObjectsCore(IEnumerable<string> fileNames, IValidationCompleteToken unmmountCompleteToken)
        {
            // Items that are not a ProjectFolder, or lack a StorageItem or its Source, are left
            // alone and count as settled. A folder that passes CanUnmount is removed from the root
            // at once; one that fails becomes unresolved.
            Func<ProjectItem, bool, GroupOperationResult.FileOperationResult> unmountAction = (item, forcibly) =>
            {

                var result = new GroupOperationResult.FileOperationResult();
                var unmountableItem = item as ProjectFolder;
                if (unmountableItem == null || unmountableItem.StorageItem == null || unmountableItem.StorageItem.Source == null)
                {
                    return result;
                }

                if (!CanUnmount(unmountableItem, forcibly))
                {
                    result.AddUnresolved(item);
                    return result;
                }

                _diskRoot.RemoveProject(unmountableItem);
                return result;
            };

            var folders = fileNames.Select(x => this.GetProjectItemByPath(x))
                                   .Where(p => p != null).ToList();

            var result = new GroupOperationResult.FileOperationResult();
            // The first pass is never forced, so any folder with open files or local changes ends
            // up unresolved here.
            foreach (var folder in folders)
            {
                var localResult = unmountAction(folder, false);
                result.JoinWith(localResult);
            }

            // With nothing unresolved, completion goes through RaiseUnmountComplete with an empty
            // result, so a caller's token is answered on this path as well as after validation.
            if (!result.HasUnresolved)
            {
                RaiseUnmountComplete(unmmountCompleteToken, new CompletedTaskEventArgs<ProjectItem>(null));

                return;
            }

            // Unresolved folders are checked by ValidateUnmountByOpenFiles, which also receives
            // the outer token so an abort on one item can be passed to it; the final callback
            // reports the whole outcome.
            UnresolvedProjectItemsValidationTask.StartNew
                (
                    result.Unresolved,
                    (x, vt) => ValidateUnmountByOpenFiles(x, vt, unmmountCompleteToken),
                    (x, forcibly) => unmountAction(x, forcibly),
                    a => RaiseUnmountComplete(unmmountCompleteToken, a)
                );
        }

        private void RaiseUnmountComplete(IValidationCompleteToken unmmountCompleteToken, TaskCompleteEventArgs<ProjectItem> a)
        {
            // Any skipped item counts as cancellation after a warning listing their absolute paths
            // is shown; the caller's token then gets AbortTask instead of Accept.
            var isCanceled = a.IsCanceled;
            if (a.SkippedItems != null && a.SkippedItems.Any())
            {
                ShowUnunmountableObjectWarning(a.SkippedItems);
                isCanceled = true;
            }

            if (unmmountCompleteToken != null)
            {
                unmmountCompleteToken.RaiseValidationCompleted(isCanceled
                                                                   ? TaskValidationAction.AbortTask
                                                                   : TaskValidationAction.Accept);
            }
        }

        /// <summary>
        /// Обновление состояния проэкции файла из хранилища, при перетаскивании на диск с отменой локальных изменений
        /// </summary>
        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            // Open files block first; otherwise the user must confirm dropping local changes
            // before a forced revert.
            ProcessFiles(filenames, (x, forcibly) => x.Revert(forcibly), ValidateLocalChangesDrop);
        }

        /// <summary>
        /// Обновление состояния проэкции файла из хранилища, при перетаскивании на диск с отменой локальных изменений
        /// </summary>
        public void DiscardFiles(IEnumerable<string> filenames)
        {
            // Uses the same validation as RevertEditedFiles: open-file check, then confirmation of
            // dropping local changes.
            ProcessFiles(filenames, (x, forcibly) => x.Discard(forcibly), ValidateLocalChangesDrop);
        }

        /// <summary>
        /// Загрузка файлов из проекций объектов
        /// </summary>
        /// <param name="filenames">Имена файлов</param>
        public void DownloadFiles(IEnumerable<string> filenames)
        {
            // Files are enqueued on the download queue; folders are walked recursively so every
            // file below them is enqueued.
            Func<ProjectItem, bool, GroupOperationResult.FileOperationResult> downloadAction = (x, forcibly) =>
            {
                var result = new GroupOperationResult.FileOperationResult();
                var file = x as ProjectFile;
                if (file != null)
                {
                    result = DownloadFile(file);
                }
                var folder = x as ProjectFolder;
                if (folder != null)
                {
                    result = DownloadFolder(folder);
                }
                return result;
            };

            ProcessFiles(filenames, (x, forcibly) => downloadAction(x, forcibly), 
                (x, vt) => vt.RaiseValidationCompleted(TaskValidationAction.SkipItem));
        }

        /// <summary>
        /// Unlike CommitFolder, visits every child whatever its state.
        /// </summary>
        private GroupOperationResult.FileOperationResult DownloadFolder(ProjectFolder projectFolder)
        {
            var result = new GroupOperationResult.FileOperationResult();
            foreach (var item in projectFolder.Children)
            {
                var downloadFileResult = item.IsDirectory ? DownloadFolder((ProjectFolder)item) : DownloadFile((ProjectFile)item);
                if (downloadFileResult.HasUnresolved)
                {
                    result.AddUnresolved(downloadFileResult.Unresolved);
                }
            }
            return result;
        }

        private GroupOperationResult.FileOperationResult DownloadFile(ProjectFile projectFile)
        {
            var result = new GroupOperationResult.FileOperationResult();
            _downloadQueue.Enqueue(projectFile);
            return result;
        }

        /// <summary>
        /// Получение последних версий файлов из хранилища.
        /// </summary>
        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            // Validation blocks open files and asks before replacing a Modified item with the
            // latest version.
            ProcessFiles(filenames, (x, forcibly) => x.GetLatestVersion(forcibly), ValidateFileVersionSwitch);
        }

        /// <summary>
        /// Raised by the version selector opened in ShowHistoryDialog; runs the same flow as
        /// GetLatestVersion for that one file, switching to the chosen file id instead.
        /// </summary>
        private void OnFileVersionSelected(object sender, Dialogs.VersionSelector.VersionSelectedEventArgs e)
        {
            var filenames = new List<string>();
            filenames.Add(e.FileName);
            ProcessFiles(filenames, (x, forcibly) => x.GetVersionByFileId(e.SelectedVerionFileId, forcibly), ValidateFileVersionSwitch);
        }

        public void ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {

            // Only paths that resolve to StoredProjectItem contribute; their storage objects are
            // collected before the dialog is opened on the UI thread.
            var selected = filenames.Select(x => this.GetProjectItemByPath(x)).Where(p => p != null).OfType<StoredProjectItem>().Select(p => p.StorageItem).ToList();
            var security = new ObjectSecurity();
            _dialogService.OnUiThreadAsync(() => SharingSettingsViewModel.ShowSharingSettingsDialog(_repository, selected, _dialogService, security, true, DialogOptions.DefaultDialogOptions));
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            // Only the first path is used. Nothing opens when it is not a ProjectFile or its
            // storage object has no file snapshots; a chosen version comes back through
            // OnFileVersionSelected.
            var file = filenames.FirstOrDefault();
            var item = this.GetProjectItemByPath(file) as ProjectFile;
            if (item == null || !item.StorageItem.FilesSnapshots.Any())
                return;
            _dialogService.OnUiThreadAsync(() =>
            {
                var versionSelector = new VersionSelectorViewModel(_repository, _fileLoadOperationFactory, item);
                versionSelector.VersionSelected += OnFileVersionSelected;
                _dialogService.ShowStandaloneDialog(versionSelector, DialogOptions.FixedSizeDialogOptions);
            });
        }

        /// <summary>
        /// Валидация файлов перед выполнением действия
        /// </summary>
        /// <param name="paths">Пути к файлами в проекте.</param>
        /// <param name="actionDelegate">Метод, выполняющий действие.</param>
        /// <param name="validationDelegate">Метод, валидирующий файл перед этим действием.</param>
        private void ProcessFiles( IEnumerable<string> paths,
                                  ProcessFileDelegate actionDelegate,
                                  ValidateFileDelegate validationDelegate)
        {
            // Paths that resolve to no item are dropped. Each item first runs with forcibly at its
            // default false; only the unresolved leftovers are passed with both delegates to
            // UnresolvedProjectItemsValidationTask, and nothing is started when all items were
            // settled.
            var projectItems = paths.Select(x => this.GetProjectItemByPath(x)).Where(p => p != null).ToList();

            var result = new GroupOperationResult.FileOperationResult();
            foreach (var projectItem in projectItems)
            {
                var localResult = actionDelegate(projectItem);
                result.JoinWith(localResult);
            }

            if (result.HasUnresolved)
            {
                UnresolvedProjectItemsValidationTask.StartNew(result.Unresolved, validationDelegate, actionDelegate);
            }
        }

        private void ValidateUnmountByOpenFiles(ProjectItem itemToUnmount,
                                                IValidationCompleteToken validationCompleteToken,
                                                IValidationCompleteToken unmountCompleteToken)
        {
            // A non-null unmount token marks an unmount started by UnmountObject. In that case an
            // AbortTask on this item is also passed on to that token, and the open-files panel is
            // shown with ShowDialog instead of as a standalone dialog.
            bool isUnmountBeforeObjectDelete = unmountCompleteToken != null;
            if (isUnmountBeforeObjectDelete)
            {
                SubscribeDeleteObjectValidation((IValidationCompleteTokenSource)validationCompleteToken, unmountCompleteToken);
            }

            // With open files, the answer waits for the panel, which replies through its own
            // token; Accept there leads on to the local-changes check, and any other answer goes
            // straight to this item's token.
            if (HasOpenFilesInside((ProjectFolder)itemToUnmount))
            {
                var openFilesValidationToken = GetOpenFilesValidationToken(itemToUnmount, validationCompleteToken);
                var openFilesPanelModel = new MountedObectOpenFilesPanelViewModel(_openedFilesMonitor, itemToUnmount.Name, openFilesValidationToken);

                _dialogService.OnUiThreadAsync(() =>
                {
                    if (isUnmountBeforeObjectDelete)
                    {
                        _dialogService.ShowDialog((object)openFilesPanelModel);
                        return;
                    }
                    _dialogService.ShowStandaloneDialog(openFilesPanelModel);
                }
                );
                return;
            }

            ValidateUnmountByProjecState(itemToUnmount, validationCompleteToken);
        }

        private void ValidateUnmountByProjecState(ProjectItem itemToUnmount, IValidationCompleteToken validationCompleteToken)
        {
            // Called with forcibly true, so only local changes decide here; open files were
            // handled before. A folder with changes is answered with SkipItem.
            var folderToUnmount = (ProjectFolder)itemToUnmount;
            if (CanUnmount(folderToUnmount, true))
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                return;
            }

            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        private void SubscribeDeleteObjectValidation(IValidationCompleteTokenSource unmountValidationToken, IValidationCompleteToken deleteValidationToken)
        {
            // Only AbortTask is passed on; Accept and SkipItem on a single item leave the outer
            // token to be answered by RaiseUnmountComplete.
            unmountValidationToken.ValidationCompleted += (s, a) =>
            {
                if (deleteValidationToken != null && a.Result.Action == TaskValidationAction.AbortTask)
                {
                    deleteValidationToken.RaiseValidationCompleted(a.Result);    
                }
            };
        }

        private IValidationCompleteToken GetOpenFilesValidationToken(ProjectItem itemToUnmount, IValidationCompleteToken unmountValidationCompleteToken)
        {
            // The panel's token copies IsLastItem from the item's token. Accept re-checks local
            // changes before answering; every other result is passed to the item's token
            // unchanged.
            var validationToken = new ValidationCompleteToken();
            validationToken.SetIsLastItem(unmountValidationCompleteToken.IsLastItem);
            validationToken.ValidationCompleted += (s, a) =>
            {
                if (a.Result.Action == TaskValidationAction.Accept)
                {
                    ValidateUnmountByProjecState(itemToUnmount, unmountValidationCompleteToken);
                    return;
                }

                unmountValidationCompleteToken.RaiseValidationCompleted(a.Result);
            };
            return validationToken;
        }

        private void ShowUnunmountableObjectWarning(IEnumerable<ProjectItem> ununmountableObjects)
        {
            // Добавить предупреждение, о том что некоторые объекты нельзя открепить

            var paths = ununmountableObjects.Select(x => PathConverter.GetProjectItemAbsolutePath(x, _storage)).ToList();
            // Paths are converted to absolute paths before the dialog is built; it is then shown
            // on the UI thread.
            var dialog = new UnableToUnmountDialog(paths);

            _dialogService.OnUiThreadAsync(() => _dialogService.ShowDialog(dialog, DialogOptions.FixedSizeDialogOptions));
        }

        private bool HasOpenFilesInside(ProjectFolder folder)
        {
            // A file with a non-zero Handle counts as open. The search recurses through every
            // subfolder and stops at the first hit; IsDirectory children are cast to
            // ProjectFolder.
            if (folder.Children.Any(x => !x.IsDirectory && x.Handle != 0L))
            {
                return true;
            }
            var childFolders = folder.Children
                .Where(x => x.IsDirectory)
                .Select(x => (ProjectFolder)x);

            return childFolders.Any(HasOpenFilesInside);
        }

        private bool HasModifiedFiles(ProjectFolder folder)
        {
            // Returns true as soon as the folder or any item below it reports CanBeUnmounted
            // false. Example: root A, subfolder B, file f in B with false: A and B pass, the
            // recursion into B finds f, so the result is true.
            if (!folder.CanBeUnmounted)
            {
                return true;
            }

            if (folder.Children.Any(x => !x.CanBeUnmounted))
            {
                return true;
            }

            var childFolders = folder.Children.Where(x => x.IsDirectory).Select(x => (ProjectFolder)x);
            return childFolders.Any(HasModifiedFiles);
        }

        private void ValidateLocalChangesDrop(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            // An open file stops the flow at the busy-file dialog, which answers the token itself;
            // otherwise the user is asked to confirm dropping local changes.
            if (!ValidateIfFileIsOpen(projectItem, validationCompleteToken))
                return;

            ShowModifiedFileWarning(projectItem, validationCompleteToken);
        }

        private void ValidateFileCommit(ProjectItem file, IValidationCompleteToken validationCompleteToken)
        {
            // Outdated files ask whether to replace the server version; any other file is accepted
            // directly.
            var projectFile = (ProjectFile)file;
            if (projectFile.IsCurrentFileOutdated)
            {
                ShowOutdatedFileCommitWarning(projectFile, validationCompleteToken);
                return;
            }
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
        }

        private void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            var taskInfo = new TaskDialogTitlesInfo
            {
                Title = LocalizationResources.ReplaceOnServerWarningTitle,
                SubTitle = string.Format(LocalizationResources.ReplaceOnServerWarningSubtitleFormat, projectFile.Name),
                ContinueTitle = LocalizationResources.ReplaceOnServerContinueTitle,
                ContinueSubtitle = LocalizationResources.ReplaceOnServerContinueSubtitle,
                SkipTitle = LocalizationResources.DeleteLocalChangesSkipTitle,
                SkipSubtitle = LocalizationResources.ReplaceOnServerSkipSubtitle
            };

            var taskDialogViewModel = new TaskDialogViewModel(projectFile.FullPath, validationCompleteToken, taskInfo);
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions));
        }

        private void ValidateFileVersionSwitch(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            // Open files block first. An item not in Modified state is accepted; a Modified one
            // needs the user to confirm dropping its local changes.
            if (!ValidateIfFileIsOpen(projectItem, validationCompleteToken))
                return;

            var canReplaceToken = projectItem.State != ProjectFileState.Modified;
            if (canReplaceToken)
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                return;
            }

            ShowModifiedFileWarning(projectItem, validationCompleteToken);
        }

        /// <summary>
        /// Returns false once the busy-file dialog is shown; from then on the dialog owns the
        /// token, and callers must not raise it themselves.
        /// </summary>
        private bool ValidateIfFileIsOpen(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            var projectFile = projectItem as ProjectFile;
            if (projectFile != null && projectFile.Handle != 0L)
            {
                ShowOpenFileWarning(projectFile, validationCompleteToken);
                return false;
            }

            return true;
        }

        private void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            // The dialog receives the token and answers it when closed; it is shown on the UI
            // thread.
            var busyFileViewModel = new BusyFileDialogViewModel(PathConverter.GetProjectItemAbsolutePath(projectFile, _storage), validationCompleteToken);
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowStandaloneDialog(busyFileViewModel, DialogOptions.FixedSizeDialogOptions));
        }

        private void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            // The subtitle names the item and says whether it is a folder or a file.
            var taskInfo = new TaskDialogTitlesInfo
                               {
                                   Title = LocalizationResources.DeleteLocalChangesWarningTitle,
                                   SubTitle = string.Format(LocalizationResources.DeleteLocalChangesWarningSubtitleFormat,
                                                    projectItem.IsDirectory ? LocalizationResources.Folder : LocalizationResources.File,
                                                    projectItem.Name),
                                   ContinueTitle = LocalizationResources.DeleteLocalChangesContinueTitle,
                                   ContinueSubtitle = LocalizationResources.DeleteLocalChangesContinueSubtitle,
                                   SkipTitle = LocalizationResources.DeleteLocalChangesSkipTitle,
                                   SkipSubtitle = LocalizationResources.DeleteLocalChangesSkipSubtitle
                               };

            // The dialog receives the token and answers it when closed; like the other warnings it
            // is built here and shown on the UI thread.
            var taskDialogViewModel = new TaskDialogViewModel(projectItem.FullPath, validationCompleteToken, taskInfo);
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions));
        }

        /// <summary>
        /// forcibly defaults to false, which is how ProcessFiles makes its first, unforced pass.
        /// </summary>
        public delegate GroupOperationResult.FileOperationResult ProcessFileDelegate(ProjectItem itemToProcess, bool forcibly = false);

        /// <summary>
        /// Validation answers by raising the token, either at once or when a dialog closes, rather
        /// than by a return value.
        /// </summary>
        public delegate void ValidateFileDelegate(ProjectItem itemToValidate, IValidationCompleteToken validationCompleteToken);

        public void Dispose()
        {
            // The queues are disposed first, then every item from the root down through
            // DisposeRecursive.
            _commitQueue.Dispose();
            _awaitingForRestore.Dispose();
            _downloadQueue.Dispose();
            DisposeRecursive(_diskRoot);
        }

        private void DisposeRecursive(ProjectItem item)
        {
            // Each item is disposed before its children are read, so Children of a disposed folder
            // must still be readable.
            item.Dispose();
            var folder = item as IFolderItem;
            if (folder == null)
                return;
            foreach (var child in folder.Children)
            {
                DisposeRecursive(child);
            }
        }

        public void OnItemLoaded(Guid id)
        {
            AwaitedForShowing awaitedItemToShow;
            // The key is the first id of the path, which GetItemToShow treats as the target, so
            // the reveal waits until the target itself has loaded. The entry is removed before
            // showing, so each path is revealed at most once; ids without an entry are ignored.
            if (_awaitingForShowing.TryGetValue(id, out awaitedItemToShow))
            {
                _awaitingForShowing.Remove(id);
                ShowMountedObject(awaitedItemToShow.PathToTarget);
            }
        }
    }
}
