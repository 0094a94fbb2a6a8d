/*
 * Acts as a data update sink for a report: it gathers the IFC nodes pushed to it while models
 * load, then groups the nodes of loaded model parts by part and releases anyone waiting for the
 * result. Node batches go into a flat accumulator through AddOrUpdateNodes; AfterObjectsLoaded
 * filters that accumulator into the per-part node map and the part lookup, then sets the loaded
 * event. WaitLoaded blocks on that event and rethrows any failure captured during loading, since
 * failures inside the callbacks are stored instead of thrown. The remaining interface members have
 * empty bodies, so their notifications leave the collected data unchanged.
 */
using System;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.SearchSets;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.SDK;
using log4net;

namespace Welletec.Pilot.BimViewer.Reports
{
    public class ReportIfcNodeCollector :
        IUpdateDataService,
        INodesUpdater,
        IVersionsUpdater,
        IRemarksUpdater,
        IDisposable,
        IRelationsUpdater,
        IIssueItemsUpdater,
        ISearchPanelUpdater,
        IReportNodesSource
    {
        /// <summary>
        /// Starts unset and is set by AfterObjectsLoaded, even on failure, or by Dispose; being
        /// manual-reset, it stays set, so every later WaitLoaded returns at once.
        /// </summary>
        private readonly ManualResetEvent _loadedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Holds the last failure from AddOrUpdateNodes or AfterObjectsLoaded; a later failure
        /// replaces an earlier one, and WaitLoaded reports only what is stored here.
        /// </summary>
        private Exception _loadingException;

        /// <summary>
        /// Flat accumulator across all model parts, keyed by node id; nothing in this class ever
        /// clears it.
        /// </summary>
        private readonly ConcurrentDictionary<IfcNodeId, IfcNode> _loadingNodesCollection =
            new ConcurrentDictionary<IfcNodeId, IfcNode>();

        /// <summary>
        /// Результирующая коллекция IfcNode по модел-партам
        /// </summary>
        private readonly ConcurrentDictionary<IModelPartInfo, ConcurrentDictionary<IfcNodeId, IfcNode>>
            _nodes = new ConcurrentDictionary<IModelPartInfo, ConcurrentDictionary<IfcNodeId, IfcNode>>();

        /// <summary>
        /// Model parts keyed by part Id, filled in AfterObjectsLoaded only for parts that
        /// contributed a loaded node; PopulateNodeAttributes looks parts up here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IModelPart> _modelParts =
            new ConcurrentDictionary<Guid, IModelPart>();

        private readonly ILog _logger = log4net.LogManager.GetLogger(typeof(ReportIfcNodeCollector));

        /// <inheritdoc />
        public IReadOnlyDictionary<IModelPartInfo, List<IfcNode>> Nodes =>
            new ReadOnlyDictionary<IModelPartInfo, List<IfcNode>>(
                _nodes.ToDictionary(x => x.Key, v => v.Value.Values.ToList()));

        /// <inheritdoc />
        public IReadOnlyDictionary<Guid, IModelPart> ModelParts => new ReadOnlyDictionary<Guid, IModelPart>(_modelParts.ToDictionary(x => x.Key, v => v.Value));

        /// <inheritdoc />
        public void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, Vector3d localOrigin, ModelPartPlacement placement)
        {
            // A failing batch is recorded rather than thrown back to the loader, and nodes added
            // before the failure stay in the accumulator.
            try
            {
                // собираем в накопитель
                foreach (var node in nodes)
                {
                    // Indexer assignment overwrites, so if two batches deliver the same id, the
                    // node from the later batch is kept.
                    _loadingNodesCollection[node.Id()] = node;
                }
            }
            catch (Exception exception)
            {
                _loadingException = exception;
            }
        }

        /// <summary>
        /// Must run after the last node batch, because only nodes already in the accumulator reach
        /// the results, and it is what releases WaitLoaded.
        /// </summary>
        public void AfterObjectsLoaded()
        {
            try
            {
                // отфильтровываем накопитель и заполняем результат по modelPart
                foreach (var node in _loadingNodesCollection)
                {
                    // Nodes of parts that are not in the Loaded state, or whose part info
                    // is not an IModelPart, are dropped from the result.
                    if (node.Value.ModelPartInfo.ModelPartState.Item1 == ModelPartLoadingState.Loaded &&
                        node.Value.ModelPartInfo is IModelPart modelPart)
                    {
                        // Grouping keys on the IModelPartInfo object and its own equality, while
                        // _modelParts keys on the part's Id.
                        if (_nodes.TryGetValue(node.Value.ModelPartInfo, out var existedNodes))
                        {
                            // A node already grouped under this part is replaced by id, so running
                            // this again does not duplicate entries.
                            existedNodes[node.Value.Id()] = node.Value;
                        }
                        else
                        {
                            // The first loaded node seen for a part creates that part's inner
                            // dictionary holding just this node.
                            _nodes[node.Value.ModelPartInfo] = new ConcurrentDictionary<IfcNodeId, IfcNode>
                            {
                                [node.Value.Id()] = node.Value
                            };
                        }

                        // Keeps the first part info seen for each Id; later nodes with the same
                        // part Id do not replace it.
                        if (!_modelParts.ContainsKey(node.Value.ModelPartInfo.Id))
                        {
                            // The cast succeeds because the condition above already matched
                            // IModelPart.
                            _modelParts[node.Value.ModelPartInfo.Id] = (IModelPart)node.Value.ModelPartInfo;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure stops the loop partway, leaving partially filled results; WaitLoaded
                // will then throw.
                _loadingException = exception;
            }
            finally
            {
                // Setting the event in finally ensures a failure here still releases blocked
                // WaitLoaded callers.
                _loadedEvent.Set();
            }
        }

        public void WaitLoaded()
        {
            // Blocks with no timeout until AfterObjectsLoaded or Dispose sets the event.
            _loadedEvent.WaitOne();
            if (_loadingException != null)
            {
                // The captured failure becomes InnerException, so callers must inspect it for the
                // real cause.
                throw new Exception("ReportIfcNodeCollector loading exception", _loadingException);
            }
        }

        /// <summary>
        /// Загружает атрибуты ноды
        /// </summary>
        public void PopulateNodeAttributes(IfcNode node)
        {
            // Throws KeyNotFoundException for a node whose part was not collected, so it is meant
            // for nodes taken from Nodes after WaitLoaded.
            var modelPart = _modelParts[node.ModelPartInfo.Id];
            // Attributes are read as of the newest file creation time across every version of
            // every snapshot: with versions created at T1 and later T2, T2 is passed; if the part
            // has no versions, Max throws InvalidOperationException.
            node.Attributes = modelPart.GetNodeAttributes(node.Id().NodeId,
                modelPart.Snapshots.SelectMany(x => x.Versions).Max(x => x.File.Created));
        }

        public void Dispose()
        {
            // Setting the event before disposing it releases any thread still blocked in
            // WaitLoaded.
            _loadedEvent?.Set();
            _loadedEvent?.Dispose();
        }

        /// <summary>
        /// Folders are not collected; only node batches and the end-of-load call change this
        /// object's state.
        /// </summary>
        public void AddOrUpdateFolder(IfcNode folder, IDataObject folderSource)
        {

        }

        /// <summary>
        /// The accumulator is not reset here, so nodes from an earlier load remain in it.
        /// </summary>
        public void BeforeObjectsLoading()
        {
        }

        public void SetObjectsLoading()
        {
        }

        /// <summary>
        /// Removal requests are ignored, so nodes already accumulated stay in the results.
        /// </summary>
        public void RemoveNodes(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
        }

        public void RemoveNodesAsync(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
        }

        /// <summary>
        /// Unloading a part does not drop its nodes or its entry in ModelParts.
        /// </summary>
        public void UnloadModelPart(IModelPartInfo modelPartInfo)
        {
        }

        public void CloseProject()
        {
        }

        public void ReportProgress(BimProgress progress)
        {
        }

        public void HideProgress()
        {
        }

        public void AddOrUpdateTessellations(IReadOnlyList<Tessellation> tessellations)
        {
        }

        public void AddOrUpdateCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node,
            Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
        }

        public void AddCustomTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme,
            TouchPointType touchPointType, IfcNodeId nodeId,
            Action<IScene> onClick)
        {
        }

        public void SetNodesVisibility(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNode> nodes, bool visible)
        {
        }

        public void SetNodesDiffHighlighting(IReadOnlyList<IfcNode> nodes, bool color, BimDiffKind diffKind)
        {
        }

        public void ColorCollisionNodes(IEnumerable<IfcNodeId> nodes)
        {
        }

        public void CompareFinished(IModelPartInfo modelPartInfo, BimModelPartVersionsDiffResult diffResult)
        {
        }

        public void DimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
        }

        public void UnDimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
        }

        public void CompareStarted(IModelPartInfo modelPartInfo)
        {
        }

        public void OnModelPartChanged(IModelPartInfo modelPartInfo)
        {
        }

        public void OnModelPartPlacementChanged(IModelPartInfo modelPartInfo, ModelPartPlacement placement)
        {
        }

        public void OnModelPartAccessChanged(IModelPartInfo modelPartInfo, AccessLevel access)
        {
        }

        public void OnModelPartScalingChanged(IModelPartInfo modelPartInfo, double scaling)
        {
        }

        public void OnModelPartLocalOriginChanged(IModelPartInfo modelPartInfo, Vector3d localOrigin)
        {
        }

        public void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh,
            List<Guid> modelPartContext = null)
        {
        }

        public void UnloadVersions(IReadOnlyList<FileVersion> versions)
        {
        }

        public void VersionsLoaded()
        {
        }

        public void SetModelPartName(IModelPartInfo modelPartInfo)
        {
        }

        /// <summary>
        /// Subscriptions are not stored; nothing is ever forwarded to the given updaters.
        /// </summary>
        public void Subscribe(INodesUpdater nodesUpdater)
        {
        }

        public void Unsubscribe(INodesUpdater nodesUpdater)
        {
        }

        public void Subscribe(IRemarksUpdater remarksUpdater)
        {
        }

        public void Unsubscribe(IRemarksUpdater remarksUpdater)
        {
        }

        public void Subscribe(IRelationsUpdater relationsUpdater)
        {
        }

        public void Unsubscribe(IRelationsUpdater relationsUpdater)
        {
        }

        public void Subscribe(IProgress<int> progress)
        {
        }

        public void Unsubscribe(IProgress<int> progress)
        {
        }

        public void Subscribe(IVersionsUpdater versionUpdater)
        {
        }

        public void Unsubscribe(IVersionsUpdater versionUpdater)
        {
        }

        public void Subscribe(IIssueItemsUpdater issueItemsUpdater)
        {
        }

        public void Unsubscribe(IIssueItemsUpdater issueItemsUpdater)
        {
        }

        public void UnsubscribeAll()
        {
        }

        public void AddOrUpdateRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks)
        {
        }

        public void DeleteRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
        }

        public void DeleteRemarksFromView(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
        }

        public void UpdateRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart)
        {
        }

        public void UpdateIssues(IEnumerable<IfcNode> nodes)
        {
        }

        public void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> relations)
        {
        }

        public void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> relations)
        {
        }

        public void Subscribe(ISearchPanelUpdater searchPanelUpdater)
        {
        }

        public void Unsubscribe(ISearchPanelUpdater searchPanelUpdater)
        {
        }

        public void SearchServiceUpdated(IModelSearchServiceEx service)
        {
        }

        /// <summary>
        /// Part state changes are ignored here; AfterObjectsLoaded reads the loading state directly
        /// from each node's part info instead.
        /// </summary>
        public void ModelPartStateUpdated(ModelPartsState state)
        {
        }

        public void CleanRemarks(IEnumerable<IfcNodeId> nodesUnloaded)
        {
        }

        public void AddCollisionMeshes(IReadOnlyList<(Guid guid, MeshProperties meshProperties, Tessellation tessellation)> meshes)
        {
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
        }

        public void SetColor(IEnumerable<IfcNodeId> ids, Bim.SDK.Color color)
        {
        }

        public void ClearColors(IEnumerable<IfcNodeId> ids)
        {
        }

        public void CollisionsJournalStateUpdated(CollisionsState state)
        {
        }

        public void ReassignModelPartNode(IfcNode project, Guid oldParentId)
        {
        }

        /// <summary>
        /// Load and unload notifications are ignored; only the state seen when AfterObjectsLoaded
        /// runs decides inclusion.
        /// </summary>
        public void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
        }

        public void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
        }
    }
}
