/*
 * Runs an export in the GOST layout. SaveProject first calls Init to store per-run state in
 * fields, then builds the ExportContext and Package and collects relations through a documents
 * export mode. It picks the root children and has ITreeExporter build and save the tree. Then it
 * optionally adds a "_sourceFiles" folder, and ExecuteFinalExportStep writes XML, HTML and a zip,
 * raises ExportFinished and opens the result. SetIgnoredTypes and SetChildrenCalculator only take
 * effect if called before SaveProject. Cancellation just cancels progress. Other exceptions cancel
 * progress on the UI thread and go to the exception listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Updater.Interface;
using Pri.LongPath;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    class ProjectExporterGost : IProjectExporter
    {
        public event EventHandler ExportFinished;

        private Package _package;

        private ProjectImport.AttrsAndTypesMap _attrAndTypesMap;
        private readonly IProcessStarter _processStarter;
        private readonly IExceptionListener _exceptionListener;
        private readonly IConnectionListener _connectionListener;
        private readonly ITreeExporter _treeExporter;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly IContext _context;
        private readonly IProjectionsRepository _repository;
        private readonly IHtmlCreator _htmlCreator;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Target directory for the run. Init swaps in a random temp folder when zipping.
        /// </summary>
        private string _selectedPath;
        /// <summary>
        /// Empty until SetIgnoredTypes is called, so by default no type is ignored.
        /// </summary>
        private IEnumerable<INType> _typesToIgnore;
        private IProgressListener _progressListener;
        private CancellationTokenSource _cancellationTokenSource;
        private ChildrenCalculator _childrenCalculator;
        private readonly ITypeFilter _sourceFilesFilter;
        private readonly ITypeFilter _exportTypeFilter;
        private IExportInfo _exportInfo;
        private IExportObjectSerializer _exportObjectSerializer;
        private readonly AsyncObjectLoader _loader;
        private int _totalExportingObjects;
        private ExportContext _exportContext;

        public ProjectExporterGost(ITreeExporter treeExporter, 
            IMultiSelectManager multiSelectManager, 
            IContext context,
            IHtmlCreator htmlCreator,
            IDialogService dialogService,
            IFileSystem fileSystem, 
            IProcessStarter processStarter, 
            IExceptionListener exceptionListener, 
            IConnectionListener connectionListener)
        {
            _treeExporter = treeExporter;
            _multiSelectManager = multiSelectManager;
            _context = context;
            _htmlCreator = htmlCreator;
            _dialogService = dialogService;
            _repository = context.GetRepository();
            _typesToIgnore = new List<INType>();
            _processStarter = processStarter;
            _exceptionListener = exceptionListener;
            _connectionListener = connectionListener;
            // The source-file filter finds source files. The export filter selects the root
            // children to export.
            _sourceFilesFilter = new PilotStorageTypeFilter(_repository, dialogService.UiThreadDispatcher);
            _exportTypeFilter = new ExportImportTypeFilter(() => _repository);
            _exportObjectSerializer = new ExportObjectSerializer(fileSystem);
            // Used by FindTopChildrenAsync to load child objects before descending into them.
            _loader = new AsyncObjectLoader(new SimultaneousLoader(new ObjectsLoader(_repository, connectionListener, dialogService.UiThreadDispatcher)));
        }

        public void SetIgnoredTypes(IEnumerable<INType> typesToIgnore)
        {
            _typesToIgnore = typesToIgnore;
        }

        public void SetChildrenCalculator(ChildrenCalculator childrenCalculator)
        {
            _childrenCalculator = childrenCalculator;
        }
        public async Task SaveProject(IExportInfo exportInfo, IEnumerable<IVersionableObjectNodeViewModel> selectedNodes, IVersionableObjectNodeViewModel rootProject, 
            IProgressListener progressListener, int totalExportingObjects, CancellationTokenSource tokenSource)
        {
            // Must come first: SetUpExportContext reads _selectedPath and _attrAndTypesMap, which
            // Init assigns.
            Init(exportInfo, progressListener, tokenSource, totalExportingObjects);
            // Materialized once because the selection is counted, indexed and projected later.
            var nodes = selectedNodes as IList<IVersionableObjectNodeViewModel> ?? selectedNodes.ToList();
            SetUpExportContext(exportInfo, rootProject);
            
            var documentMode = new DocumentsExportMode(_repository, _dialogService.UiThreadDispatcher, _typesToIgnore, _connectionListener, exportInfo);
            await documentMode.AddRelationsAsync(rootProject.StorageItem);

            var rootChildren = HandleRootChildren(nodes);
            // An empty list here means the single-root branch already showed "project is empty"
            // and raised ExportFinished. This return sits outside the try, so nothing is
            // cancelled. A multi-node selection continues even when empty.
            if (rootChildren.Count == 0 && !_package.Project.IsHelperObject)
                return;

            try
            {
                await _treeExporter.BuildAndSaveTree(_package.Project, rootChildren, documentMode, _progressListener, _exportInfo, tokenSource);
                if (_exportInfo.IncludeSourceFile)
                    await ExportSourceFiles(documentMode.LinkedSourceObjectIds, documentMode.LinkedSourceFoldersIds);

                ExecuteFinalExportStep();
            }
            catch (OperationCanceledException) 
            {
                _progressListener.Cancel();
            }
            catch (Exception e)
            {
                _dialogService.OnUiThread(_progressListener.Cancel);
                _exceptionListener.HandleError(e);
            }
        }

        private void SetUpExportContext(IExportInfo exportInfo, IVersionableObjectNodeViewModel rootProject)
        {
            _exportContext = new ExportContext(new DocumentObject(rootProject.StorageItem, true), exportInfo.FolderMaxNumberOfSymbols, exportInfo.FileMaxNumberOfSymbols, _selectedPath, _exportInfo.ProjectName, _attrAndTypesMap);
            // The Package wraps the root node. It is what GenerateXml serializes, so the
            // organisation name travels with it.
            _package = new Package(_exportContext.Project)
            {
                Organization = _exportInfo.OrganisationName
            };
        }

        private IList<Guid> HandleRootChildren(IList<IVersionableObjectNodeViewModel> nodes)
        {
            // Children are expanded only when exactly one node is selected and it is the export
            // root. In any other case the root becomes a helper container and the selected ids are
            // exported as given. For example, picking two sub-folders makes a helper root with
            // those two ids.
            if (nodes.Count == 1 && nodes.First().StorageItem.Id.Equals(_package.Project.Id))
            {
                var selectedNode = nodes.First();
                // A root that is not a project keeps only its project-type children that match the
                // export filter.
                return GetRootChildren(selectedNode, !selectedNode.Type.IsProject);
            }
            _package.Project.IsHelperObject = true;
            return nodes.Select(n => n.StorageItem.Id).ToList();
        }

        private async Task ExportSourceFiles(HashSet<Guid> linkedSourceObjects, HashSet<Guid> linkedSourceFolders)
        {
            if (!CanExportSourceFiles(linkedSourceObjects, linkedSourceFolders))
                return;

            var sourceFiles = await FindTopChildrenAsync(_package.Project.StorageObject.DObject, _sourceFilesFilter, _package.Project.StorageObject);
            if (!sourceFiles.Any())
                return;
            _progressListener.SetInfoMessage(Welletec.Pilot.Client.Properties.Resources.SavingSourceFiles + "...");
            // Sets the progress total. A helper root uses the count of linked source objects.
            // Otherwise the calculator counts on the UI thread and resets progress to its count +
            // 1 once done. Each call adds another handler.
            if (_package.Project.IsHelperObject)
                _progressListener.ResetProgress(linkedSourceObjects.Count);
            else if (_childrenCalculator != null)
            {
                _childrenCalculator.CalculationFinished += (sender, args) => { _progressListener.ResetProgress(_childrenCalculator.ChildrenCount + 1); };
                _dialogService.OnUiThread(() => { _childrenCalculator.CalcSourceFiles(); });
            }
            var sourceFilesMode = new SourceFilesExportMode(_repository, _dialogService.UiThreadDispatcher, _typesToIgnore, _exportInfo, _package.Project.IsHelperObject)
            {
                LinkedSourceObjectIds = linkedSourceObjects,
                LinkedSourceFoldersIds = linkedSourceFolders
            };

            // This folder has no storage object, so LocationPath and LocationName are set
            // explicitly. Otherwise the lazy getters would need StorageObject or would walk a
            // null-title path. Adding it to the project's children puts it into the XML and HTML
            // passes.
            var sourceFilesFolder = new Folder
            {
                Parent = _package.Project,
                ParentId = _package.Project.Id,
                Type = ExportContext.SOURCE_FILES_FOLDER,
                TypeName = ExportContext.SOURCE_FILES_FOLDER,
                LocationPath = Path.Combine(_package.Project.LocationPath, _package.Project.LocationName),
                LocationName = ExportContext.SOURCE_FILES_FOLDER,
                ExportContext = _package.Project.ExportContext
            };
            _package.Project.Children.Folder.Add(sourceFilesFolder);

            await _treeExporter.BuildAndSaveTree(sourceFilesFolder, sourceFiles, sourceFilesMode, _progressListener, _exportInfo, _cancellationTokenSource);
        }

        private bool CanExportSourceFiles(HashSet<Guid> linkedSourceObjects, HashSet<Guid> linkedSourceFolders)
        {
            // Skips the step when a helper root has no linked source objects, or when a project
            // root has no direct child passing the source-file filter.
            if (_package.Project.IsHelperObject && !linkedSourceObjects.Any())
                return false;
            if (_package.Project.StorageObject.Type.IsProject && !GetFilteredChildren(_package.Project.StorageObject.DObject, _sourceFilesFilter).Any())
                return false;
            return true;
        }

        private async Task<List<Guid>> FindTopChildrenAsync(INObject storageObject, ITypeFilter sourceFilesFilter, IDocumentObject root)
        {
            // Searches downward until matches are found. Matching children of an object are
            // returned without going deeper. Otherwise all its children are loaded and searched,
            // and their results are concatenated. Example: project A, folder B with no matches,
            // B's child C with two matching children gives those two ids. For a non-project root,
            // its direct non-project children return nothing.
            if (!root.Type.IsProject && root.Id == storageObject.ParentId && !_repository.GetType(storageObject.TypeId).IsProject)
                return new List<Guid>();

            var ids = GetFilteredChildren(storageObject, sourceFilesFilter);

            if (!ids.Any())
            {
                var objects = await _loader.LoadAsync(storageObject.Children.Select(x => x.ObjectId));
                foreach (var obj in objects)
                {
                    var temp = await FindTopChildrenAsync(obj.Source, sourceFilesFilter, root);
                    ids.AddRange(temp);
                }
            }
            return ids;
        }

        private void Init(IExportInfo exportInfo, IProgressListener progressListener, CancellationTokenSource tokenSource, int totalExportingObjects)
        {
            _exportInfo = exportInfo;
            _progressListener = progressListener;

            _selectedPath = exportInfo.SelectedPath;
            _cancellationTokenSource = tokenSource;
            _totalExportingObjects = totalExportingObjects;

            _exportObjectSerializer.SetListener(_progressListener);

            // When zipping, files are written to a random temp folder. CompressToZip then puts the
            // archive in the user's SelectedPath and deletes that folder.
            if (_exportInfo.CompressToZip)
                _selectedPath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Path.GetRandomFileName());

            // Rebuilt on every run from the current context.
            _attrAndTypesMap = new ProjectImport.AttrsAndTypesMap(_context as IContextWrapper);
        }

        private IList<Guid> GetRootChildren(IVersionableObjectNodeViewModel selectedNode, bool isProjectFolder)
        {
            // The root itself counts as one progress step.
            _progressListener.IncrementProgress();
            var rootChildren = isProjectFolder ? GetChildrenOfProjectFolder(selectedNode, _exportTypeFilter) : GetFilteredChildren(selectedNode.StorageItem.Source, _exportTypeFilter);
            if (rootChildren.Count == 0)
            {
                // With no matching children, a node that has files is exported as itself.
                // Otherwise the user sees an error and ExportFinished fires, and SaveProject stops
                // on the empty list.
                if (selectedNode.CurrentFiles.Any())
                    rootChildren.Add(selectedNode.StorageItem.Id);
                else
                {
                    _dialogService.OnUiThread(() =>
                    {
                        _dialogService.ShowError(Welletec.Pilot.Client.Properties.Resources.ProjectIsEmpty, Welletec.Pilot.Client.Properties.Resources.ExportingProject, null);
                    });
                    ExportFinishedInvoke();
                }
            }
            return rootChildren;
        }

        private List<Guid> GetChildrenOfProjectFolder(IVersionableObjectNodeViewModel selectedNode, ITypeFilter exportTypeFilter)
        {
            var result = new List<Guid>();
            foreach (var dChild in selectedNode.StorageItem.Children)
            {
                var type = _repository.GetType(dChild.TypeId);
                // A child counts only if it is of project type and its type also passes the
                // filter.
                if (type.IsProject && exportTypeFilter.Matches(type.Id))
                    result.Add(dChild.ObjectId);
            }
            return result;
        }

        public void ExecuteFinalExportStep()
        {
            if (_exportInfo.GenerateXml)
                GenerateXml();

            // Taken before zipping. When zipping, it is replaced by SelectedPath, so the folder
            // holding the archive is opened instead of the index page.
            var resultPath = _package.Project.IndexPagePath;

            if (_exportInfo.GenerateHtml)
                GenerateHtml();

            if (_exportInfo.CompressToZip)
                resultPath = CompressToZip();

            ExportFinishedInvoke();

            // The result opens only after listeners have heard ExportFinished, and only when HTML
            // was produced.
            if (_exportInfo.GenerateHtml)
                _processStarter.ProcessStart(resultPath);
        }

        private void GenerateXml()
        {
            _progressListener.SetInfoMessage(Welletec.Pilot.Client.Properties.Resources.SerializingObjects + "...");

            _exportObjectSerializer.Serialize(_package, _cancellationTokenSource);
        }

        private void GenerateHtml()
        {
            // Progress restarts at the total object count for the HTML pass.
            _progressListener.ResetProgress(_totalExportingObjects);

            _htmlCreator.GetHtml(_package.Project, _exportInfo.OrganisationName, _exportInfo.OrganisationWebsite, 
                _exportInfo.SelectedLogo, _cancellationTokenSource.Token, _progressListener, _exportInfo.IncludeSourceFile);
        }

        private string CompressToZip()
        {
            _progressListener.SetInfoMessage(Welletec.Pilot.Client.Properties.Resources.CompressFilesToZip);

            // The archive is named after the project folder and placed in the user's chosen path.
            // The folder compressed is the project folder in the temp path.
            var compressFileName = Path.Combine(_exportInfo.SelectedPath, _package.Project.LocationName);
            var folderToCompress = Path.Combine(_package.Project.LocationPath, _package.Project.LocationName);

            _multiSelectManager.ZipManager.CompressToZip(compressFileName + ".zip", folderToCompress);

            var directoryInfo = new DirectoryInfo(folderToCompress);
            // Clears the read-only flag on the top folder only, then removes the whole temp export
            // tree.
            directoryInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;

            directoryInfo.Delete(true);
            return _exportInfo.SelectedPath;
        }

        private List<Guid> GetFilteredChildren(INObject obj, ITypeFilter filter)
        {
            return obj.Children.Filter(filter).ToList();
        }

        private void ExportFinishedInvoke()
        {
            // Raised on whatever thread is running the export; with no subscribers nothing
            // happens.
            ExportFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
