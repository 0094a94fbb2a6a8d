using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Dialogs;
using Pri.LongPath;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using INodeSortingService = Welletec.Pilot.ProjectionsRepository.INodeSortingService;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// Объект, перестраивающий иерархию объектов в дерево объектов,
    /// используемое для сохранения в сформированный файл обмена
    /// (данный объект полностью отвечает за выгрузку файлов из хранилища,
    /// создание списка объектов)
    /// </summary>
    internal class TreeExporter : ITreeExporter
    {
        private const int PATH_MAX_LENGHT = 248;

        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IDialogService _dialogService;
        private readonly INodeSortingService _nodeSortingService;
        private readonly IDocumentFileSaveProvider _fileSaveProvider;

        private IProgressListener _progressListener;
        private CancellationTokenSource _cancellationTokenSource;
        private IExportInfo _exportInfo;
        private IFileSystem _fileSystem;
        private ITypeFilter _sourceFilesFilter;

        private bool _skipAll;

        public TreeExporter(IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            INodeSortingService nodeSortingService,
            IFileSystem fileSystem,
            IMultiSelectManager multiSelectManager)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dialogService = dialogService;
            _nodeSortingService = nodeSortingService;
            _fileSystem = fileSystem;
            _fileSaveProvider = multiSelectManager.DocumentFileSaveProvider;

            _sourceFilesFilter = new PilotStorageTypeFilter(_repository, _dialogService.UiThreadDispatcher);
        }

        #region ITreeExporter members

        /// <summary>
        /// Метод, строящий дерево на основе настроек выгрузки и сохраняющий файлы в файловую систему
        /// </summary>
        /// <param name="root">Корневой элемент иерархии выгрузки</param>
        /// <param name="children">Идентификаторы объектов, которые надо выгрузить</param>
        /// <param name="mode">Режим выгрузки</param>
        /// <param name="progressListener">Объект, обновляющий прогресс выгрузки</param>
        /// <param name="exportInfo">Объект с информацией о выгрузке</param>
        /// <param name="cancellationTokenSource">Объект, с помощью которого возможно отменить загрузку иерархии</param>
        public async Task BuildAndSaveTree(ExportObjectGost root, IList<Guid> children, IExportMode mode,
            IProgressListener progressListener, IExportInfo exportInfo, CancellationTokenSource cancellationTokenSource)
        {
            _progressListener = progressListener;
            _exportInfo = exportInfo;
            _cancellationTokenSource = cancellationTokenSource;
            _skipAll = false;
            await LoadChildrenAsync(children, root, root.Children, mode);
        }

        #endregion

        private async Task LoadChildrenAsync(IList<Guid> ids, ExportObjectGost parent, Children container, IExportMode mode)
        {
            var children = await LoadObjectsAsync(ids);
            var comparer = new ObjectComparer(_nodeSortingService.GetNodeSortState(parent.Id));
            var list = children.ToList();
            list.Sort(comparer);
            foreach (var childObject in list)
            {
                var document = new DocumentObject(childObject, isAssociations: true);

                // Checked once per child before any work on it, so cancelling from the error
                // dialog stops the export at the next object rather than mid-save.
                _cancellationTokenSource?.Token.ThrowIfCancellationRequested();

                // Progress advances for every loaded child, including those the mode then skips,
                // so the total counts loaded objects rather than exported ones.
                _progressListener.IncrementProgress(document.GetTitle());

                if (!mode.CanCreateExportObject(childObject, parent)) continue;

                var exportEntity = mode.CreateExportObject(document, parent);
                container.AddChild(exportEntity);

                await mode.AddRelationsAsync(childObject);

                // загружаем файлы-источники, если необходимо
                if (childObject.Type.IsEcmDocument() && _exportInfo.IncludeSourceFile)
                    await ExportEcmSourceFilesAsync(document, exportEntity as Document);

                // Children are exported before the parent is saved, so the parent's folder or
                // files are written after its whole subtree; CreateFolder walks up to create
                // missing parent folders first.
                var nestedChildren = GetFilteredChildren(document, mode.Filter);
                if (nestedChildren.Any())
                {
                    await LoadChildrenAsync(nestedChildren, exportEntity, exportEntity.Children, mode);
                }

                await SaveExportObject(exportEntity, mode);
            }
        }

        private List<Guid> GetFilteredChildren(IDocumentObject obj, ITypeFilter filter)
        {
            return obj.Children.Filter(filter).ToList();
        }

        private async Task<IEnumerable<IObject>> LoadObjectsAsync(IEnumerable<Guid> ids)
        {
            IObjectsLoader loader = new AsyncObjectLoader(
                                        new SimultaneousLoader(
                                                new ObjectsLoader(_repository, _connectionListener,   _dialogService.UiThreadDispatcher,OperationPriority.Low)));
            var children = (await loader.LoadAsync(ids)).ToList();

            // An empty load result is treated as a structure error and aborts the whole export,
            // even for a single missing level.
            if (!children.Any())
            {
                throw new PilotException(Resources.ErrorLoadingProjectStructure);
            }

            return children;
        }

        private async Task ExportEcmSourceFilesAsync(IDocumentObject obj, Document exportEntity)
        {
            // Source files are the children that pass the storage type filter, exported in
            // original format into EcmChildren instead of the regular child list.
            var ecmIds = GetFilteredChildren(obj, _sourceFilesFilter);
            if (!ecmIds.Any())
            {
                return;
            }

            // Uses a separate mode with an empty type list, so the recursive call applies its own
            // filter and relations rather than those of the caller's mode.
            var exportAsOriginalFormat = new SourceFilesExportMode(_repository, _dialogService.UiThreadDispatcher, new List<INType>(), _exportInfo, false);
            await LoadChildrenAsync(ecmIds, exportEntity, exportEntity.EcmChildren, exportAsOriginalFormat);
        }

        private async Task SaveExportObject(ExportObjectGost exportEntity, IExportMode mode)
        {
            var document = exportEntity as Document;
            if (document != null)
                await SaveFiles(document, mode);
            else
                CreateFolder(exportEntity);
        }

        private void CreateFolder(ExportObjectGost exportObject)
        {
            // Ancestors are created first so the directory chain exists before this folder;
            // IsFolderCreated stops repeat creation when siblings share a parent.
            if (exportObject.Parent != null && !exportObject.Parent.IsFolderCreated)
            {
                CreateFolder(exportObject.Parent);
            }

            if (!exportObject.IsFolderCreated)
            {
                var path = Path.Combine(exportObject.LocationPath, exportObject.LocationName);
                
                // Paths of 248 characters or more are rejected even though long path APIs are
                // used, so the exported tree stays openable by tools with the classic directory
                // limit.
                if (path.Length >= PATH_MAX_LENGHT)
                {
                    throw new System.IO.PathTooLongException();
                }

                _fileSystem.CreateDirectory(path);

                exportObject.IsFolderCreated = true;

                if (_exportInfo.GenerateHtml)
                {
                    // Each folder gets a "_data" subfolder only when HTML generation is on.
                    _fileSystem.CreateDirectory(_fileSystem.CombinePath(path, "_data"));
                }
            }
        }

        private async Task SaveFiles(Document document, IExportMode mode)
        {
            if (document.Parent != null && !document.Parent.IsFolderCreated)
                CreateFolder(document.Parent);

            var options = new FileSaverOptions()
                .WithSavePrintVersion(_exportInfo.SavePrintDocuments && mode is DocumentsExportMode)
                .WithSignSaveMode(_exportInfo.SignSaveMode);
            var result = await _fileSaveProvider.SaveToDiskAsync(new IDocumentObject[] {document.StorageObject}, document.LocationPath, options);

            // A null entry or an empty saved name counts as a failed file; once the user picks
            // "skip for all", no more dialogs appear and failures are silently dropped.
            if (!_skipAll && result.Any(x => x == null || string.IsNullOrEmpty(x.SavedFileName)))
            {
                HandleFileError(document.StorageObject.GetTitle());
            }

            // Only successfully saved entries are kept, so a document with failed files still
            // lists whatever did save.
            if (result.Any())
            {
                var filesAndSigs = result.Where(x => x != null && !string.IsNullOrEmpty(x.SavedFileName)).ToList();
                document.SetFilesAndSignatures(filesAndSigs);
            }
        }

        /// <summary>
        /// The dialog result only sets flags: Cancel fires the shared token, which
        /// LoadChildrenAsync sees before the next child, and Skip with "do it for all" sets
        /// _skipAll.
        /// </summary>
        private void HandleFileError(string filename)
        {
            var token = new ValidationCompleteToken();
            token.ValidationCompleted += (sender, args) =>
            {
                if (args.Result.Action == TaskValidationAction.AbortTask)
                {
                    _cancellationTokenSource?.Cancel();
                }

                if (args.Result.Action == TaskValidationAction.SkipItem && args.Result.DoItForAll)
                {
                    _skipAll = true;
                }
            };
            var titles = new TaskDialogTitlesInfo
            {
                Title = Resources.ExportingProject,
                SubTitle = string.Format(Resources.ErrorLoadingFile, filename),
                SkipTitle = Resources.SkipFile,
                SkipSubtitle = string.Empty,
            };
            var model = new TaskDialogViewModel(filename, token, titles);
            _dialogService.ShowDialogOnUiThread(model, DialogOptions.FixedSizeDialogOptions);
        }
    }
}
