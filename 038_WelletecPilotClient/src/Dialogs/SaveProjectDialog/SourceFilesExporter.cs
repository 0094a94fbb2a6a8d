/*
 * Copies a project's source files to disk as a tree of ExportObject nodes, walking the object
 * hierarchy level by level, and raises ExportFinished once when the walk ends or fails.
 * SaveSourceFiles records the root and the linked source file ids, then has ObjectsRecursiveLoader
 * load the documents under the source parent on the UI thread. Its CalculationFinished handler
 * starts SaveLinkedSourceFiles, which loads each level through SimultaneousLoader, handles it on a
 * worker task and recurses into children. _visitedList holds ids still in progress and is the lock
 * that serialises batches; when it empties, the export is over.
 */
using Welletec.Pilot.Client.BatchPrint;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// Класс для выгрузки исходных файлов проекта
    /// </summary>
    internal class SourceFilesExporter
    {
        private readonly IFileSystem _fileSystem;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IProgressListener _progressListener;
        private readonly IEnumerable<INType> _typesToIgnore;
        private readonly IFileSaveProvider _fileSaveProvider;
        private readonly IDialogService _dialogService;
        private readonly SimultaneousLoader _simultaneousLoader;
        private readonly ObjectsRecursiveLoader _objectsRecursiveLoader;
        private readonly ITypeFilter _filter;
        private readonly int _folderMaxSymbols;
        private readonly int _fileMaxSymbols;
        private readonly bool _includeSecretObjects;
        /// <summary>
        /// Ids whose subtree is not finished yet; the export counts as done when this list becomes
        /// empty.
        /// </summary>
        private readonly List<Guid> _visitedList = new List<Guid>();
        /// <summary>
        /// Set when the user skips a failed file for all files, so later failures raise no dialog.
        /// </summary>
        private bool _skipAll;
        /// <summary>
        /// Guards ExportFinished so it is raised at most once, whether by the normal end or by an
        /// exception.
        /// </summary>
        private bool _isAllSourceTreePassed;
        private bool _createDataFolder;
        /// <summary>
        /// True when the root is a helper object; only linked source files and the folders leading
        /// to them are then exported, as NeedToExport decides.
        /// </summary>
        private bool _isPartExport;
        private List<Guid> _linkedSourceFilesIds;
        private List<Guid> _rootChildrenIds;
        private ExportObject _rootSourcExportObject;

        /// <summary>
        /// Holds the exception that ended the export, including the OperationCanceledException
        /// thrown after cancellation; it is set before ExportFinished is raised.
        /// </summary>
        internal Exception OccuredException { get; private set; }

        public SourceFilesExporter(
            IFileSystem fileSystem,
            IProgressListener progressListener,
            IEnumerable<INType> typesToIgnore,
            IFileSaveProvider fileSaveProvider,
            IDialogService dialogService,
            CancellationTokenSource cancellationTokenSource,
            int folderMaxSymbols,
            int fileMaxSymbols,
            bool includeSecretObjects,
            SimultaneousLoader simultaneousLoader,
            ObjectsRecursiveLoader objectsRecursiveLoader,
            ITypeFilter filter
            )
        {
            _fileSystem = fileSystem;
            _cancellationTokenSource = cancellationTokenSource;
            _progressListener = progressListener;
            _typesToIgnore = typesToIgnore;
            _fileSaveProvider = fileSaveProvider;
            _dialogService = dialogService;
            _folderMaxSymbols = folderMaxSymbols;
            _fileMaxSymbols = fileMaxSymbols;
            _includeSecretObjects = includeSecretObjects;
            _simultaneousLoader = simultaneousLoader;
            _objectsRecursiveLoader = objectsRecursiveLoader;
            _filter = filter;
        }

        /// <summary>
        /// Raised on the worker task that finishes the last batch, while that task holds the lock
        /// on _visitedList.
        /// </summary>
        public event EventHandler ExportFinished;

        /// <summary>
        /// Сохранить все исходные файлы
        /// </summary>
        internal void SaveSourceFiles(List<Guid> rootSourceChildrenIds, ExportObject sourceParentExportObject, ExportObject rootExportObject, bool createDataFolder)
        {
            _rootChildrenIds = rootSourceChildrenIds;
            _rootSourcExportObject = sourceParentExportObject;
            _createDataFolder = createDataFolder;
            // Linked ids are gathered before any loading, because NeedToExport reads them in every
            // batch.
            _isPartExport = rootExportObject.IsHelperObject;
            _linkedSourceFilesIds = GetAllLinkedSourceFiles(rootExportObject);
            // The handler is attached before GetDocuments is called, so the calculation cannot
            // finish unhandled.
            _dialogService.UiThreadDispatcher.BeginInvoke(() =>
            {
                _objectsRecursiveLoader.CalculationFinished += ObjectsRecursiveLoaderOnCalculationFinished;
                _objectsRecursiveLoader.GetDocuments(new[] { sourceParentExportObject.Id });
            });
        }

        /// <summary>
        /// Same as the overload above, except that part export and the linked ids come from the
        /// project.
        /// </summary>
        internal void SaveSourceFiles(List<Guid> rootSourceChildrenIds, ExportObject sourceParentExportObject, Project project, bool createDataFolder)
        {
            _rootChildrenIds = rootSourceChildrenIds;
            _rootSourcExportObject = sourceParentExportObject;
            _createDataFolder = createDataFolder;
            _isPartExport = project.IsHelperObject;
            _linkedSourceFilesIds = GetAllLinkedSourceFiles(project);
            _dialogService.UiThreadDispatcher.BeginInvoke(() =>
            {
                _objectsRecursiveLoader.CalculationFinished += ObjectsRecursiveLoaderOnCalculationFinished;
                _objectsRecursiveLoader.GetDocuments(new[] { sourceParentExportObject.Id });
            });
        }

        private void ObjectsRecursiveLoaderOnCalculationFinished(object sender, CalculationObjectsEventArgs e)
        {
            if (!(sender is ObjectsRecursiveLoader objectsLoader))
                return;

            // The handler detaches itself, so each SaveSourceFiles call reacts to one calculation
            // only.
            objectsLoader.CalculationFinished -= ObjectsRecursiveLoaderOnCalculationFinished;

            // The walk starts only if the loaded documents include the source parent; otherwise
            // nothing is exported and ExportFinished is not raised from here.
            if (objectsLoader.Documents.FirstOrDefault(o => o.Id.Equals(_rootSourcExportObject.Id)) != null)
            {
                SaveLinkedSourceFiles(_rootChildrenIds, _rootSourcExportObject, _createDataFolder);
            }
        }

        /// <summary>
        /// Сохранить связанные исходные файлы
        /// </summary>
        private void SaveLinkedSourceFiles(IEnumerable<Guid> ids, ExportObject parentExportObject, bool createDataFolder)
        {
            // Each loaded batch runs on a new task and takes the lock on _visitedList, so batches
            // never interleave; the recursive call for children runs inside the lock held by its
            // parent's batch.
            Action<IEnumerable<IObject>> loadAction = objects => Task.Factory.StartNew(() =>
            {
                lock (_visitedList)
                {
                    try
                    {
                        foreach (var obj in objects)
                        {
                            // Cancellation, whether from the error dialog or from outside, throws
                            // here and ends in the catch below.
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                            _progressListener.IncrementProgress(Properties.Resources.SavingSourceFiles
                                + Environment.NewLine + obj.Title);

                            //Если при выгрузке части объектов
                            if (NeedToExport(obj))
                            {
                                var sourceFile = new XpsDocumentObject(obj, true);
                                var exportObject = new ExportObject(sourceFile, parentExportObject, _folderMaxSymbols, _fileMaxSymbols, _fileSystem, createDataFolder, true);
                                // Handling a needed child finishes the parent's entry; the child's
                                // own id stays listed until its subtree is done.
                                _visitedList.Remove(parentExportObject.Id);

                                // Objects of type id 1, ignored types and, unless secret objects
                                // are included, secret objects are left out together with their
                                // subtree.
                                if (obj.Type.Id == 1 || _typesToIgnore.Contains(obj.Type) || !_includeSecretObjects && obj.SecretInfo.IsSecret)
                                {
                                    _visitedList.Remove(obj.Id);
                                    continue;
                                }

                                // A child already present under this parent is neither added nor
                                // saved a second time.
                                if (parentExportObject.Children.FirstOrDefault(c => c.Id == exportObject.Id) != null)
                                {
                                    _visitedList.Remove(obj.Id);
                                    continue;
                                }
                                parentExportObject.Children.Add(exportObject);

                                var md5 = _fileSaveProvider.SaveSourceFiles(
                                    sourceFile, exportObject.LocationPath, false);

                                // A null entry in the returned collection marks a file that failed
                                // to save; a null collection, or an earlier skip-all choice, shows
                                // no dialog.
                                if (md5 != null && !_skipAll && md5.Contains(null))
                                {
                                    HandleFileError(obj.Title);
                                }

                                List<Guid> children = null;
                                // Children are read and filtered through a blocking Invoke on the
                                // UI thread before this task uses them.
                                _dialogService.UiThreadDispatcher.Invoke(() =>
                                {
                                    children = obj.Children.Filter(_filter).ToList();
                                });

                                // With children, the object stays listed and becomes the parent of
                                // the next level; without them, it is marked as a file and its
                                // entry is finished.
                                if (children.Count > 0)
                                {
                                    SaveLinkedSourceFiles(children, exportObject, createDataFolder);
                                }
                                else
                                {
                                    exportObject.IsFolder = false;
                                    _visitedList.Remove(obj.Id);
                                }
                            }
                            else
                            {
                                _visitedList.Remove(obj.Id);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OccuredException = ex;
                        // The first exception ends the export; batches still pending may run
                        // afterwards but cannot raise ExportFinished again.
                        if (!_isAllSourceTreePassed)
                        {
                            _isAllSourceTreePassed = true;
                            OnExportFinished();
                        }
                    }

                    // Every batch checks for an empty list after its work, so whichever batch
                    // removes the last id raises the event.
                    if (!_visitedList.Any() && !_isAllSourceTreePassed)
                    {
                        _isAllSourceTreePassed = true;
                        OnExportFinished();
                    }
                }
            });

            // Ids are added before loading starts; in the recursive call the parent's id is still
            // listed at this point, so the list cannot empty in the middle of the tree.
            _visitedList.AddRange(ids);
            _dialogService.UiThreadDispatcher.BeginInvoke(() =>
            {
                // A load failure only shows an error dialog; ExportFinished is not raised for it
                // here.
                _simultaneousLoader.Load(ids, loadAction, () =>
                {
                    _dialogService.ShowException(new Exception(Properties.Resources.ErrorLoadingProjectStructure));
                });
            });
        }

        /// <summary>
        /// A full export needs everything. In a part export a project file is needed only if it is
        /// linked, and a project folder only if a linked id is the folder itself or lies below it;
        /// with one linked file inside F/G, both F and G are exported and other folders are not.
        /// </summary>
        private bool NeedToExport(IObject obj)
        {
            if (!_isPartExport)
            {
                return true;
            }

            if (obj.IsProjectFile())
            {
                return _linkedSourceFilesIds.Contains(obj.Id);
            }
            //Если папка то, если внутри него есть Исходник
            if (obj.IsProjectFolder())
            {
                foreach (var sourceFileId in _linkedSourceFilesIds)
                {
                    if (IsDescendantOfFolder(obj, sourceFileId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Searches in order: the object itself, the ids of its direct children, then each child
        /// taken from _objectsRecursiveLoader's documents. A child not found there gives null and
        /// closes that branch with false.
        /// </summary>
        private bool IsDescendantOfFolder(IObject obj, Guid sourceFileId)
        {
            if (obj == null)
                return false;

            if(sourceFileId.Equals(obj.Id))
            {
                return true;
            }
            if(!obj.Children.Any())
            {
                return false;
            }
            var children = obj.Children.Select(o => o.ObjectId).ToList();
            if (children.Contains(sourceFileId))
            {
                return true;
            }
            //Для рекурсивного поиска нужны прямые потомки. Они должны уже загрузиться.
            //В нашем списке есть все прямые потомки
            
            foreach(var childId in children)
            {
                var child = _objectsRecursiveLoader.Documents.FirstOrDefault(o => o.Id.Equals(childId));
                if(IsDescendantOfFolder(child, sourceFileId))
                {
                    return true;
                }
            }
            return false;
        }

        #region Связанные исходные файлы
        /// <summary>
        /// Идентификаторы всех связанных исходных файлов в дереве ExportObject
        /// </summary>
        private List<Guid> GetAllLinkedSourceFiles(ExportObject rootExportObject)
        {
            var ids = new List<Guid>();
            GetAllChildsLinkedFilesIds(ids, rootExportObject);
            return ids;
        }
        private List<Guid> GetAllLinkedSourceFiles(Project project)
        {
            //Ищем Id для всех объектов, связанных с Исходниками. 
            var ids = new List<Guid>();
            GetAllChildsLinkedFilesIds(ids, project);
            return ids;
        }

        /// <summary>
        /// Все ссылки на исходные файлы в дереве ExportObject 
        /// </summary>
        private void GetAllChildsLinkedFilesIds(List<Guid> ids, ExportObject exportObject)
        {
            // Only relations keyed SourceFiles count; the walk is depth-first and keeps duplicate
            // ids.
            ids.AddRange(exportObject.Relations.Where(k => k.Key.Equals(RelationType.SourceFiles)).Select(k => k.Value).ToList());

            foreach (var child in exportObject.Children)
            {
                GetAllChildsLinkedFilesIds(ids, child);
            }
        }
        /// <summary>
        /// Все ссылки в дереве ProjectDocuments 
        /// </summary>
        private void GetAllChildsLinkedFilesIds(List<Guid> ids, ExportObjectGost exportObject)
        {
            foreach (var document in exportObject.Children.Document)
            {
                // Every relation target of each document's storage object is taken, with no filter
                // on relation type, and then the folders are walked recursively.
                ids.AddRange(document.StorageObject.Relations.Select(r => r.TargetId).ToList());
            }
            foreach(var folder in exportObject.Children.Folder)
            {
                GetAllChildsLinkedFilesIds(ids, folder);
            }
        }

        #endregion

        /// <summary>
        /// Asks the user what to do about a file that failed to save. Abort cancels the shared
        /// token source, so the next ThrowIfCancellationRequested in a batch stops the export. Skip
        /// with the for-all choice sets _skipAll. Any other answer lets the export go on.
        /// </summary>
        private void HandleFileError(string filename)
        {
            var token = new ValidationCompleteToken();
            token.ValidationCompleted += (sender, args) =>
            {
                if (args.Result.Action == TaskValidationAction.AbortTask)
                {
                    _cancellationTokenSource.Cancel();
                }

                if (args.Result.Action == TaskValidationAction.SkipItem && args.Result.DoItForAll)
                {
                    _skipAll = true;
                }
            };

            var titlesInfo = new TaskDialogTitlesInfo
            {
                Title = Properties.Resources.ExportingProject,
                SubTitle = string.Format(Properties.Resources.ErrorLoadingFile, filename),
                SkipTitle = Properties.Resources.SkipFile,
                SkipSubtitle = string.Empty
            };

            var viewModel = new TaskDialogViewModel(filename, token, titlesInfo);
            _dialogService.ShowDialogOnUiThread(viewModel, DialogOptions.FixedSizeDialogOptions);
        }

        protected virtual void OnExportFinished()
        {
            ExportFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
