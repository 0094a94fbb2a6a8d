using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.Common;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// The coordination model open in a viewer tab, with its loaded model parts by id. Nodes are
    /// read in the shown version (the actual one, DateTime.MaxValue, until the versions panel shows
    /// another) and, while comparing, in the compared one.
    /// </summary>
    public class CoordinationModel : ICoordinationModel, ICoordinationModelChangeWatcherListener, IDisposable
    {
        private readonly IBimDataSourceFactory _factory;
        private readonly IObjectsRepository _repository;
        private readonly ICoordinationModelUpdater _coordinationModelUpdater;
        private readonly IUpdateDataService _updateDataService;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IFileProvider _fileProvider;
        private readonly IFilesInUseContainer _filesInUseContainer;
        private readonly IBimCacheInitializationService _bimCacheInitializationService;
        private readonly IRebuildOperationsListener _operationsListener;
        private readonly IBimObjectChangeWatcher<ICoordinationModelChangeWatcherListener> _watcher;
        private readonly Dictionary<Guid, IModelPart> _modelParts = new Dictionary<Guid, IModelPart>();
        private DateTime _version = DateTime.MaxValue;
        private DateTime? _comparedVersion;

        public CoordinationModel(IBimDataSourceFactory factory, IObjectsRepository repository, ICoordinationModelUpdater coordinationModelUpdater,
            IUpdateDataService updateDataService, IContextThreadDispatcher dispatcher, IFileProvider fileProvider,
            IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheInitializationService,
            IRebuildOperationsListener operationsListener, IBimObjectChangeWatcher<ICoordinationModelChangeWatcherListener> watcher)
        {
            _factory = factory;
            _repository = repository;
            _coordinationModelUpdater = coordinationModelUpdater;
            _updateDataService = updateDataService;
            _dispatcher = dispatcher;
            _fileProvider = fileProvider;
            _filesInUseContainer = filesInUseContainer;
            _bimCacheInitializationService = bimCacheInitializationService;
            _operationsListener = operationsListener;
            _watcher = watcher;
        }

        public Guid? CoordinationModelId { get; private set; }

        public bool InCompareMode => _comparedVersion.HasValue;

        public IReadOnlyCollection<IModelPart> ModelParts => _modelParts.Values;

        public IModelPart GetModelPart(Guid modelPartId) => _modelParts.TryGetValue(modelPartId, out var modelPart) ? modelPart : null;

        /// <summary>
        /// Opens the model (its metadata brought up to date first) and loads the given parts, or
        /// every model part among its children when none is given.
        /// </summary>
        public async Task OpenAsync(IDataObject coordinationModel, IEnumerable<Guid> modelPartIds)
        {
            Close();
            CoordinationModelId = coordinationModel.Id;
            await _coordinationModelUpdater.TryUpdateCoordinationModelIfNeededAsync(coordinationModel);
            await ReloadModelPartsAsync(modelPartIds ?? coordinationModel.Children);
            // The model, its folders, model parts and shortcut targets are watched: a new version of a loaded part is appended.
            _watcher.Subscribe(coordinationModel.Id, this);
        }

        public bool IsModelPartLoaded(Guid modelPartId) => _modelParts.ContainsKey(modelPartId);

        /// <summary>
        /// A part already loaded is unloaded and made anew from the repository's object.
        /// </summary>
        public async Task ReloadModelPartsAsync(IEnumerable<Guid> modelPartIds)
        {
            if (!CoordinationModelId.HasValue)
                return;

            foreach (var modelPartId in modelPartIds.ToList())
            {
                var source = await _repository.GetObjectAsync(modelPartId, _dispatcher);
                if (!BimSystemTypeNames.AllModelParts().Any(x => x == source.Type.Name))
                    continue;

                UnloadModelPart(modelPartId);
                var modelPart = _factory.CreateModelPart(source, CoordinationModelId.Value, _updateDataService, _fileProvider,
                    _filesInUseContainer, _bimCacheInitializationService, _operationsListener);
                _modelParts[modelPartId] = modelPart;
                modelPart.Initialize();
                using (var token = new CancellationTokenTaskSource(new CancellationTokenSource()))
                    await modelPart.LoadVersion(DateTime.MinValue, _version, token, new Dictionary<IfcNodeId, (ColorS, bool)>());
                // The part's versions go to the versions panel (UnloadModelPart takes them out again).
                _updateDataService.InvalidateVersions(modelPart.Snapshots.SelectMany(x => x.Versions).ToList(), false);
            }
            _updateDataService.VersionsLoaded();
        }

        /// <summary>
        /// Shows the given model parts (all when none is given) in the version chosen in the versions
        /// panel; with no versionFrom the parts load the version whole.
        /// </summary>
        public async Task ShowVersionAsync(DateTime? versionFrom, DateTime versionTo, IReadOnlyCollection<Guid> modelPartIds)
        {
            _version = versionTo;
            foreach (var modelPart in _modelParts.Values.Where(x => modelPartIds == null || modelPartIds.Contains(x.Id)).ToList())
            {
                using (var token = new CancellationTokenTaskSource(new CancellationTokenSource()))
                    await modelPart.LoadVersion(versionFrom ?? DateTime.MinValue, versionTo, token, new Dictionary<IfcNodeId, (ColorS, bool)>());
            }
        }

        public void UnloadModelPart(Guid modelPartId)
        {
            if (!_modelParts.TryGetValue(modelPartId, out var modelPart))
                return;

            _modelParts.Remove(modelPartId);
            modelPart.UnloadModelPart();
            modelPart.Dispose();
        }

        public void Close()
        {
            _watcher.Unsubscribe();
            foreach (var modelPartId in _modelParts.Keys.ToList())
                UnloadModelPart(modelPartId);
            _comparedVersion = null;
            _version = DateTime.MaxValue;
            CoordinationModelId = null;
        }

        public async Task CompareVersionsAsync(DateTime actualVersion, DateTime versionToCompare, IReadOnlyList<Guid> modelPartIds, bool dim)
        {
            _comparedVersion = versionToCompare;
            foreach (var modelPart in modelPartIds.Select(GetModelPart).Where(x => x != null))
            {
                await modelPart.CompareVersionsAsync(actualVersion, versionToCompare);
                if (dim)
                    modelPart.Dim(versionToCompare);
            }
        }

        public void ExitCompareMode()
        {
            _comparedVersion = null;
            foreach (var modelPart in _modelParts.Values)
                modelPart.ExitCompareMode(_version);
        }

        public IEnumerable<IfcNode> GetNodeHistory(IfcNodeId nodeId, DateTime revisionFrom)
        {
            return GetModelPart(nodeId.ModelPartId)?.GetNodeHistoryFromActualSnapshot(nodeId.NodeId, revisionFrom) ?? Enumerable.Empty<IfcNode>();
        }

        public ElementPropertySet[] GetNodeAttributes(IfcNodeId nodeId)
        {
            return GetModelPart(nodeId.ModelPartId)?.GetNodeAttributes(nodeId.NodeId, _version) ?? Array.Empty<ElementPropertySet>();
        }

        public ElementPropertySet[] GetNodeAttributesForComparedVersion(IfcNodeId nodeId)
        {
            if (!_comparedVersion.HasValue)
                return Array.Empty<ElementPropertySet>();
            return GetModelPart(nodeId.ModelPartId)?.GetNodeAttributes(nodeId.NodeId, _comparedVersion.Value) ?? Array.Empty<ElementPropertySet>();
        }

        public ElementPropertySet[] GetNodeCoordinationAttributes(IfcNodeId nodeId)
        {
            return GetModelPart(nodeId.ModelPartId)?.GetNodeCoordinationAttributes(nodeId.NodeId, _version) ?? Array.Empty<ElementPropertySet>();
        }

        public void ApplyNodeCoordinationAttributesChanges(IfcNodeId nodeId, EditableElementProperty[] editedAttributes)
        {
            GetModelPart(nodeId.ModelPartId)?.ApplyNodeCoordinationAttributesChanges(nodeId.NodeId, _version, editedAttributes);
        }

        public void Dispose()
        {
            Close();
            _watcher.Dispose();
        }

        #region ICoordinationModelChangeWatcherListener

        /// <summary>
        /// A changed object of the open model: a loaded model part (or a shortcut's target) appends its new version,
        /// which goes to the versions panel. False once the model is closed, so the watcher follows it no further.
        /// </summary>
        public Task<bool> OnBimObjectChangedAsync(IDataObject value, bool shouldLoad)
        {
            if (!CoordinationModelId.HasValue)
                return Task.FromResult(false);
            _dispatcher.Invoke(() =>
            {
                foreach (var modelPart in _modelParts.Values.Where(x => x.Id == value.Id).ToList())
                    modelPart.AppendVersion(value);
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// A loaded model part deleted or forbidden is unloaded.
        /// </summary>
        public Task OnBimObjectIsUnavailable(IDataObject dataObject)
        {
            _dispatcher.Invoke(() =>
            {
                foreach (var modelPart in _modelParts.Where(x => x.Value.Id == dataObject.Id).ToList())
                    UnloadModelPart(modelPart.Key);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing in the viewer raises it; the open model keeps the shortcut's part as loaded.
        /// </summary>
        public void OnShortcutModelPartCannotBeUpdated(Guid externalModelPartId, UpdateCoordinationModelResult updateResult)
        {
        }

        #endregion
    }
}
