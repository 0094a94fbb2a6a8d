/*
 * Represents one loaded BIM model part: it holds the part's repository data object and its version
 * snapshots, and pushes nodes, dimming, diff highlighting, placement, local origin and access
 * changes into the update data service. Construction builds the snapshot list from the source, and
 * SetSource later swaps the source and re-reads placement, local origin, access and subclass
 * attributes. CompareVersionsAsync stores a diff that the highlighting, visibility and
 * ExitCompareMode calls depend on; until it runs, or after ExitCompareMode clears it, those calls
 * do nothing. The part also listens to a change watcher for remark, relation and source-file
 * objects. UnloadModelPart removes its nodes and versions, then either disposes the part or resets
 * it for reuse.
 */
using System;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using DValue = Welletec.Pilot.DataClasses.DValue;
using Unit = Welletec.Pilot.BimViewer.Converters.Unit;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimMergers;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;
using ColorS = Welletec.Pilot.Common.ColorS;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// Subclasses supply the version-specific node queries, caching, diffs and any extra
    /// coordination attributes; this base owns the shared state and the calls into the update data
    /// service.
    /// </summary>
    internal abstract class ModelPartBase : IModelPart, IModelPartChangeWatcherListener
    {
        protected readonly IObjectsRepository _repository;
        protected readonly IUpdateDataService _updateDataService;
        protected readonly IBimObjectChangeWatcher<IModelPartChangeWatcherListener> _watcher;
        protected readonly IExceptionListener _exceptionListener;
        protected readonly string _fileExtension;
        /// <summary>
        /// Null means compare mode is off; SetNodesHighlighting, SetNodesVisibility and
        /// ExitCompareMode return at once while it is null.
        /// </summary>
        protected BimModelPartVersionsDiffResult _versionsDiffData;
        /// <summary>
        /// Recreated in SetSource so that later RebuildVersions and AppendVersion calls work
        /// against the current source object.
        /// </summary>
        private ModelPartVersionBuilder _partVersionBuilder;
        private IDataObject _source;
        /// <summary>
        /// Null until CheckPlacement or EditPlacement sets it; readers substitute an empty
        /// placement while it is null.
        /// </summary>
        private ModelPartPlacement _placement = null;
        /// <summary>
        /// Passed with every AddOrUpdateNodes call and replaced by CheckLocalOrigin when the
        /// source's raw origin changes.
        /// </summary>
        protected Vector3d _localOrigin = new Vector3d(0, 0, 0);
        private bool _isDisposed;
        /// <summary>
        /// These flags make the watcher subscriptions happen once; UnsubscribeAll clears the
        /// remarks and relations flags but not the source-file flag.
        /// </summary>
        private bool _areRemarksInitialized;
        private bool _areRelationsInitialized;
        private bool _sourceFileInitialized;
        /// <summary>
        /// Starts at None, so the first CheckAccess reports a change unless the current access is
        /// also None.
        /// </summary>
        private AccessLevel _currentAccess = AccessLevel.None;
        private Guid _shortcutId = Guid.Empty;
        /// <summary>
        /// Volatile so that a flag written on one thread is seen by reads of IsInitialized and
        /// IsLoaded on other threads.
        /// </summary>
        private volatile bool _isInitialized;
        protected readonly IObjectModifier _modifier;
        /// <summary>
        /// Built in the constructor, replaced by RebuildVersions and extended in place by
        /// AppendVersion.
        /// </summary>
        private List<BimModelPartSnapshotContext> _snapshots;

        protected IBimStylesHolder _bimStylesHolder;
        protected IRebuildOperationsListener _operationListener;
        
        /// <summary>
        /// Unique property names shared by GetNodeCoordinationAttributes and
        /// ApplyNodeCoordinationAttributesChanges, so edited values can be matched back to an axis.
        /// </summary>
        private const string ATTRIBUTE_NAME_ORIGIN_X = "Origin_X";
        private const string ATTRIBUTE_NAME_ORIGIN_Y = "Origin_Y";
        private const string ATTRIBUTE_NAME_ORIGIN_Z = "Origin_Z";
        private const string ATTRIBUTE_NAME_ROTATION_X = "Rotation_X";
        private const string ATTRIBUTE_NAME_ROTATION_Y = "Rotation_Y";
        private const string ATTRIBUTE_NAME_ROTATION_Z = "Rotation_Z";

        /// <summary>
        /// Compared by CheckSourceFile; _modelPartModified stays MinValue until
        /// InitializeSourceFileRelationAsync finds both files, and file-change events are ignored
        /// until then.
        /// </summary>
        protected DateTime _sourceFileModified = DateTime.MinValue;
        protected DateTime _modelPartModified = DateTime.MinValue;

        public Guid IfcProjectId { get; set; } = Guid.Empty;

        /// <summary>
        /// Changed only through SetState.
        /// </summary>
        public (ModelPartLoadingState state, string message) ModelPartState { get; private set; } = (ModelPartLoadingState.NotInitialized, string.Empty);
        public virtual bool IsReady { get; protected set; } = true;

        #region PID

        protected ModelPartBase(IDataObject source, IObjectsRepository repository, IObjectModifier modifier,
            IUpdateDataService updateDataService,
            IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher, IExceptionListener exceptionListener, string fileExtension, IRebuildOperationsListener operationsListener)
        {
            _source = source;
            _modifier = modifier;
            _repository = repository;
            _updateDataService = updateDataService;
            _watcher = watcher;
            _exceptionListener = exceptionListener;
            _fileExtension = fileExtension;
            _operationListener = operationsListener;

            // Fixed at construction; BimModelPartType queries _repository, which must already be
            // assigned above.
            IsIfc = source.Type.Id == BimModelPartType.Id;

            _partVersionBuilder = new ModelPartVersionBuilder(source, repository, _fileExtension);
            // Snapshots are built eagerly here, so Snapshots is never null after construction.
            _snapshots = _partVersionBuilder.BuildVersions();
        }
        #endregion

        public abstract Task LoadVersion(DateTime versionFrom, DateTime versionTo,
            CancellationTokenTaskSource token, Dictionary<IfcNodeId, (ColorS, bool)> styleState,
            BimProgress progress = null);

        public abstract void BuildCache();

        public virtual void NotifyAttributesChanged()
        { }

        public void SetStyleHolder(IBimStylesHolder bimStylesHolder)
        {
            _bimStylesHolder = bimStylesHolder;
        }

        protected string FileExtension
        {
            get { return _fileExtension; }
        }

        public Guid Id => Source.Id;
        public virtual Guid ParentId => Source.ParentId;
        public string ModelPartName => Source.DisplayName;
        public bool IsIfc { get; }
        public int? TypeId => Source.Type.Id;
        public string TypeTitle => Source.Type?.Title;
        /// <summary>
        /// True only between Initialize and Dispose; RebuildVersions also makes it false by
        /// clearing IsInitialized.
        /// </summary>
        public bool IsLoaded => IsInitialized && !_isDisposed;
        public Guid RelationProxyFolderId { get; private set; }
        public IReadOnlyCollection<BimModelPartSnapshotContext> Snapshots => _snapshots;
        public ModelPartPlacement Placement => _placement;
        protected IfcNode ProjectNode { get; set; }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        public virtual Guid ShortcutId
        {
            get { return _shortcutId; }
            private set
            {
                _shortcutId = value;
            }
        }

        public bool IsAllNodesDimmed { get; private set; }

        /// <summary>
        /// The setter reports a change to the update data service only when the display name
        /// differs from the previous object's name.
        /// </summary>
        public IDataObject Source
        {
            get { return _source; }
            private set
            {
                var oldValue = _source;
                _source = value;
                if (_source.DisplayName != oldValue.DisplayName)
                    _updateDataService.OnModelPartChanged(this);
            }
        }

        public abstract void DropCache(bool restore = false);

        #region Public Methods

        /// <summary>
        /// Only sets the flag; RebuildVersions clears it, after which this call takes effect again.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized) return;
            IsInitialized = true;
        }

        /// <summary>
        /// The project node is the root of the part's node tree, carrying the part's own id and
        /// parent id so the whole part appears as one IfcProject entry.
        /// </summary>
        protected virtual IfcNode BuildProjectNode()
        {
            return new IfcNode
            {
                Name = Source.DisplayName,
                Type = IfcClasses.IfcProject
            }
            .WithId(Id)
            .WithParentId(ParentId)
            .WithModelPartInfo(this);
        }

        /// <summary>
        /// The first call creates and pushes the project node; later calls only react when the
        /// source's parent id no longer matches the node's, re-parenting it and reporting the part
        /// as changed.
        /// </summary>
        public virtual void InvalidateParent()
        {
            if (ProjectNode == null)
            {
                ProjectNode = BuildProjectNode();
                _updateDataService.AddOrUpdateNodes(new[] { ProjectNode }, _localOrigin, Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
            }
            else if (Source.ParentId != ProjectNode.ParentGuid)
            {
                ProjectNode.WithParentId(Source.ParentId);
                _updateDataService.OnModelPartChanged(this);
            }
        }

        public virtual void SetSource(IDataObject source, bool invalidateParent)
        {
            // Assigned first so the setter compares names against the old object and the builder
            // and CheckAttributes below read the new one.
            Source = source;
            _partVersionBuilder = new ModelPartVersionBuilder(_source, _repository, FileExtension);
            CheckAttributes();
            if (invalidateParent)
                InvalidateParent();
        }

        /// <summary>
        /// Processing status is checked by linking the part to its related source file and
        /// comparing timestamps, see InitializeSourceFileRelationAsync.
        /// </summary>
        public virtual Task CheckProcessingStatusAsync(IDataObject source, IContextThreadDispatcher dispatcher)
        {
            return InitializeSourceFileRelationAsync(source, dispatcher);
        }

        /// <summary>
        /// Reaching Normal state with no project node yet creates and pushes it; in every case the
        /// part is reported as changed.
        /// </summary>
        public void SetState(ModelPartLoadingState state, string stateMessage)
        {
            ModelPartState = (state, stateMessage);

            if (ProjectNode == null && state == ModelPartLoadingState.Normal)
            {
                ProjectNode = BuildProjectNode();
                _updateDataService.AddOrUpdateNodes(new[] { ProjectNode }, _localOrigin, Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
            }

            _updateDataService.OnModelPartChanged(this);
        }

        /// <summary>
        /// IsAllNodesDimmed makes repeated calls cheap: once set, nothing is resent until UnDim
        /// clears it. All nodes from the earliest version up to toVersion are dimmed.
        /// </summary>
        public void Dim(DateTime toVersion)
        {
            if (IsAllNodesDimmed) return;
            var nodesToDim = GetIfcNodesByVersion(DateTime.MinValue, toVersion).Select(x => x.Id()).ToList();
            _updateDataService.DimNodes(this, nodesToDim);
            IsAllNodesDimmed = true;
        }

        /// <summary>
        /// Dims only the given nodes and leaves IsAllNodesDimmed unchanged.
        /// </summary>
        public void Dim(IReadOnlyList<IfcNodeId> nodes)
        {
            _updateDataService.DimNodes(this, nodes);
        }

        /// <summary>
        /// Unlike Dim, this has no early return, so the node list is always resent.
        /// </summary>
        public void UnDim(DateTime toVersion)
        {
            var nodesToUnDim = GetIfcNodesByVersion(DateTime.MinValue, toVersion).Select(x => x.Id()).ToList();
            _updateDataService.UnDimNodes(this, nodesToUnDim);
            IsAllNodesDimmed = false;
        }

        /// <summary>
        /// Does nothing outside compare mode or when the chosen diff category is empty.
        /// </summary>
        public void SetNodesHighlighting(bool highlighted, BimDiffKind diffKind)
        {
            if (_versionsDiffData == null) return;
            var nodes = GetNodesToProcess(diffKind);
            if (!nodes.Any()) return;
            _updateDataService.SetNodesDiffHighlighting(nodes, highlighted, diffKind);
        }

        public void SetNodesVisibility(bool isVisible, BimDiffKind diffKind)
        {
            if (_versionsDiffData == null) return;
            var nodes = GetNodesToProcess(diffKind);
            if (!nodes.Any()) return;
            _updateDataService.SetNodesVisibility(this, nodes, isVisible);
        }

        /// <summary>
        /// Maps a diff kind to its list in the stored diff; Removed maps to DeletedNodes, and any
        /// other value throws.
        /// </summary>
        private IReadOnlyList<IfcNode> GetNodesToProcess(BimDiffKind diffKind)
        {
            switch (diffKind)
            {
                case BimDiffKind.Added:
                    return _versionsDiffData.AddedNodes;
                case BimDiffKind.Modified:
                    return _versionsDiffData.ModifiedNodes;
                case BimDiffKind.AttributesModified:
                    return _versionsDiffData.AttributesModifiedNodes;
                case BimDiffKind.Removed:
                    return _versionsDiffData.DeletedNodes;
                case BimDiffKind.Unchanged:
                    return _versionsDiffData.UnchangedNodes;
                default:
                    throw new ArgumentOutOfRangeException(nameof(diffKind), diffKind, null);
            }
        }

        /// <summary>
        /// Deleted nodes are absent from the actual version, so they and their tessellations are
        /// pushed back into the scene to be shown as removed, with their remarks hidden; the
        /// highlighting and counts follow.
        /// </summary>
        public async Task<VersionsComparisonInfo> CompareVersionsAsync(DateTime actualVersion, DateTime versionToCompare)
        {
            _versionsDiffData = await GetVersionDiffAsync(actualVersion, versionToCompare);

            _updateDataService.AddOrUpdateTessellations(_versionsDiffData.TessellationsToRemove);
            _updateDataService.AddOrUpdateNodes(_versionsDiffData.DeletedNodes, _localOrigin, Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
            _updateDataService.UpdateRemarksVisibility(_versionsDiffData.DeletedNodes, false);

            return HighlightVersionsDiffResult(_versionsDiffData);
        }

        protected abstract Task<BimModelPartVersionsDiffResult> GetVersionDiffAsync(DateTime actualVersion, DateTime versionToCompare);
        /// <summary>
        /// Gets all BIM objects by version. These BIM objects exist from the earliest version to the <paramref name="toVersion"/> version.
        /// </summary>
        /// <param name="fromVersion">From version</param>
        /// <param name="toVersion">To version</param>
        protected abstract IEnumerable<IfcNode> GetIfcNodesByVersion(DateTime fromVersion, DateTime toVersion);

        #region ElementDataView

        /// <summary>
        /// Gets element attributes
        /// </summary>
        public abstract ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime version);

        public abstract IEnumerable<IfcNode> GetNodeHistoryFromActualSnapshot(Guid nodeId, DateTime version, int latestTop = int.MaxValue);

        /// <summary>
        /// Splits the modified ids into unchanged, placement-modified and attribute-changed lists
        /// and gathers the tessellations of removed nodes. Each modified id must be a key in both
        /// caches, otherwise the dictionary lookup throws. The computed state is written onto the
        /// before-node itself, so the cached node is changed.
        /// </summary>
        protected static BimModelPartVersionsDiffResult GetVersionDiffCore(List<IfcNode> nodesAdded,
            List<IfcNode> nodesRemoved,
            List<IfcNodeId> nodesModified,
            IReadOnlyDictionary<IfcNodeId, IfcNode> nodesFromCache,
            IReadOnlyDictionary<IfcNodeId, IfcNode> nodesToCache,
            Dictionary<Guid, Tessellation> tessellationsCache)
        {
            var updated = new List<IfcNode>();
            var unchanged = new List<IfcNode>();
            var attributesChangedNodes = new List<IfcNode>();
            var deletedTess = new List<Tessellation>();

            foreach (var node in nodesRemoved)
            {
                // Removed nodes without meshes contribute no tessellations.
                if (node.MeshesProperties == null || !node.MeshesProperties.Any())
                    continue;

                var meshIds = node.MeshesProperties.Keys;
                // Mesh ids missing from the tessellation cache are skipped instead of failing the
                // lookup.
                deletedTess.AddRange(meshIds.Where(tessellationsCache.ContainsKey).Select(x => tessellationsCache[x]));
            }

            foreach (var id in nodesModified)
            {
                var beforeNode = nodesFromCache[id];
                var afterNode = nodesToCache[id];

                // Example: three ids compared as Regular, PlacementAndAttributesModified and
                // RemarksChanged give one unchanged node, one modified node and two
                // attribute-changed nodes, because the middle one lands in both lists.
                beforeNode.ObjectState = IfcNodeChangeAnalyzer.Compare(beforeNode, afterNode, tessellationsCache);
                switch (beforeNode.ObjectState)
                {
                    case IfcNodeState.Regular:
                        unchanged.Add(beforeNode);
                        continue;
                    case IfcNodeState.PlacementModified:
                        updated.Add(beforeNode);
                        continue;
                    case IfcNodeState.AttributesModified:
                    case IfcNodeState.PlacementAndAttributesModified:
                        updated.Add(beforeNode);
                        attributesChangedNodes.Add(beforeNode);
                        continue;
                    // Remark or relation changes count as attribute changes only, not as model
                    // changes.
                    case IfcNodeState.RemarksChanged:
                    case IfcNodeState.RelationsChanged:
                        attributesChangedNodes.Add(beforeNode);
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return new BimModelPartVersionsDiffResult(nodesAdded, updated, attributesChangedNodes, nodesRemoved,
                unchanged, deletedTess);
        }

        /// <summary>
        /// Each category gets its own colour; a node in both the modified and attribute lists is
        /// highlighted for both kinds, attributes kind first. CompareStarted is reported only after
        /// all highlighting is set, and the returned counts are the list sizes.
        /// </summary>
        private VersionsComparisonInfo HighlightVersionsDiffResult(BimModelPartVersionsDiffResult versionsDiff)
        {
            _updateDataService.SetNodesDiffHighlighting(versionsDiff.AddedNodes, BimDiffColors.Instance.HighlightAdded, BimDiffKind.Added);
            _updateDataService.SetNodesDiffHighlighting(versionsDiff.AttributesModifiedNodes, BimDiffColors.Instance.HighlightAttrsModified, BimDiffKind.AttributesModified);
            _updateDataService.SetNodesDiffHighlighting(versionsDiff.ModifiedNodes, BimDiffColors.Instance.HighlightModified, BimDiffKind.Modified);
            _updateDataService.SetNodesDiffHighlighting(versionsDiff.DeletedNodes, BimDiffColors.Instance.HighlightRemoved, BimDiffKind.Removed);
            _updateDataService.SetNodesDiffHighlighting(versionsDiff.UnchangedNodes, BimDiffColors.Instance.HighlightUnchanged, BimDiffKind.Unchanged);

            _updateDataService.CompareStarted(this);

            var comparisonInfo = new VersionsComparisonInfo(versionsDiff.AddedNodes.Count, versionsDiff.ModifiedNodes.Count,
                versionsDiff.AttributesModifiedNodes.Count, versionsDiff.DeletedNodes.Count, versionsDiff.UnchangedNodes.Count);
            return comparisonInfo;
        }

        /// <summary>
        /// Snapshots are rebuilt from the current builder; IsLoaded reads false until Initialize
        /// runs again.
        /// </summary>
        public void RebuildVersions()
        {
            _snapshots = _partVersionBuilder.BuildVersions();
            IsInitialized = false;
        }

        /// <summary>
        /// Returns false when the actual file snapshot has no .bm file or when its newest .bm file
        /// is already a known version. A single .bm file means a new snapshot is filled and its
        /// last version is taken; with more files, a version for the newest file is added to the
        /// snapshot whose id equals the first file's id. Example: three .bm files whose newest is
        /// unknown add one version to an existing snapshot.
        /// </summary>
        public bool AppendVersion(IDataObject dataObject)
        {
            // The extension match is exact, so only files ending in lowercase ".bm" are counted.
            var actualFiles = dataObject.ActualFileSnapshot.Files.Where(x => Path.GetExtension(x.Name) == ".bm")
                .OrderBy(f => f.Created).ToList();

            var actualFile = actualFiles.LastOrDefault();
            if (actualFile == null)
                return false;

            var alreadyExists = Snapshots.SelectMany(x => x.Versions).OrderBy(x => x.File.Created).FirstOrDefault(f => f.File.Id == actualFile.Id) != null;
            if (alreadyExists)
                return false;

            var snapshotAdded = actualFiles.Count == 1;
            FileVersion newVersion = null;
            if (snapshotAdded)
            {
                _partVersionBuilder.FillSnapshotVersions(dataObject.ActualFileSnapshot, _snapshots, true);
                newVersion = _snapshots.Last().Versions.Last();
            }
            else
            {
                newVersion = _partVersionBuilder.CreateFileVersion(actualFile, snapshotAdded);
                var actualSnapshotId = dataObject.ActualFileSnapshot.Files.First().Id;
                // First throws if no stored snapshot has this id.
                _snapshots.First(x => x.SnapshotId == actualSnapshotId).Versions.Add(newVersion);
            }
            OnVersionAdded();
            // Only the new version is sent, scoped to this part's id.
            _updateDataService.InvalidateVersions(new[] { newVersion }, true, new List<Guid> { Id });
            return true;
        }

        protected virtual void OnVersionAdded()
        { }

        /// <summary>
        /// Reverses what CompareVersionsAsync added: the temporarily restored deleted nodes are
        /// removed, their remarks are updated with mesh properties stripped, and the diff is
        /// cleared, which ends compare mode.
        /// </summary>
        public void ExitCompareMode(DateTime? versionToRestore)
        {
            if (_versionsDiffData == null) return;

            _updateDataService.CompareFinished(this, _versionsDiffData);
            var deletedIds = _versionsDiffData.DeletedNodes.Select(x => x.Id()).ToList();
            _updateDataService.RemoveNodesAsync(deletedIds, true);
            _updateDataService.UpdateRemarksVisibility(_versionsDiffData.DeletedNodes.Select(x => x.WithMeshProperties(null)), false);
            _versionsDiffData = null;
        }

        #endregion

        /// <summary>
        /// All nodes across every version, except the project node, are removed and their remarks
        /// updated, then all versions are unloaded. A permanent unload removes the project node
        /// with the flag true and disposes the part. Otherwise the project node is removed with the
        /// flag false, the state goes back to Normal and remark and relation subscriptions are
        /// dropped.
        /// </summary>
        public void UnloadModelPart(bool unloadPermanently = true)
        {
            _updateDataService.UnloadModelPart(this);
            var loadedNodes = GetIfcNodesByVersion(DateTime.MinValue, DateTime.MaxValue).ToList();
            var projId = ProjectNode?.Id();

            if (loadedNodes.Any())
            {
                var removeNodes = loadedNodes.Select(n => n.Id())
                    .Where(x => x != projId)
                    .ToList();
                _updateDataService.RemoveNodesAsync(removeNodes, true);
                _updateDataService.UpdateRemarksVisibility(loadedNodes, true);
            }

            _updateDataService.UnloadVersions(Snapshots.SelectMany(x => x.Versions).ToList());
            if (unloadPermanently)
            {
                if (projId.HasValue)
                    _updateDataService.RemoveNodesAsync(new[] { projId.Value }, true);
                Dispose();
            }
            else
            {
                if (projId.HasValue)
                    _updateDataService.RemoveNodesAsync(new[] { projId.Value }, false);
                // ProjectNode is still set here, so SetState only records the state and reports
                // the change; it does not rebuild the node.
                SetState(ModelPartLoadingState.Normal, string.Empty);
                UnsubscribeAll();
            }

            OnModelPartUnloaded(unloadPermanently);
        }

        protected virtual void OnModelPartUnloaded(bool permanent)
        { }
        /// <summary>
        /// Gets coordination properties
        /// </summary>
        public ElementPropertySet[] GetNodeCoordinationAttributes(Guid nodeId, DateTime version)
        {
            // The shown origin is the stored translation minus nullTranslation, the shift that
            // rotating about the world origin gives the base origin (b - R*b). With zero rotation
            // nullTranslation is zero and the stored translation is shown as it is.
            var pl = _placement != null ?  _placement : ModelPartPlacement.EmptyModelPartPlacement();
            var translation = pl.GetTranslation();
            var xyzRotation = pl.GetXYZRotation();
            var baseOrigin = LocalOriginManager.GetOriginByModelPart(Source);
            var nullTranslation =
                baseOrigin - ModelPartPlacement.EmptyModelPartPlacement().SetXYZRotation(xyzRotation) * baseOrigin;
            translation -= nullTranslation;
            // Example: a stored rotation of π/2 radians is shown as 90.
            xyzRotation *= 180.0 / Math.PI;//convert radians to degrees
            var originProperties = new List<ElementPropertySet>
            {
                new ElementPropertySet
                {
                    Name = Resources.OriginPropertySetName,
                    Properties = new EditableElementProperty[]
                    {
                        new EditableElementProperty(ATTRIBUTE_NAME_ORIGIN_X, 0)
                        {
                            Name = Resources.XPropertyName,
                            Value = (DValue) translation.X,
                            Unit = IfcAttributeFormatter.GetUnitShort(UnitPrefix.ENUM_NONE, Unit.Meter)
                        },
                        new EditableElementProperty(ATTRIBUTE_NAME_ORIGIN_Y, 0)
                        {
                            Name = Resources.YPropertyName,
                            Value = (DValue) translation.Y,
                            Unit = IfcAttributeFormatter.GetUnitShort(UnitPrefix.ENUM_NONE, Unit.Meter)
                        },
                        new EditableElementProperty(ATTRIBUTE_NAME_ORIGIN_Z, 0)
                        {
                            Name = Resources.ZPropertyName,
                            Value = (DValue) translation.Z,
                            Unit = IfcAttributeFormatter.GetUnitShort(UnitPrefix.ENUM_NONE, Unit.Meter)
                        }
                    }
                }
            };

            var rotationProperties = new List<ElementPropertySet>
            {
                new ElementPropertySet
                {
                    Name = Resources.RotationPropertySetName,
                    Properties = new EditableElementProperty[]
                        {
                            new EditableElementProperty(ATTRIBUTE_NAME_ROTATION_X, 0)
                            {
                                Name = Resources.XPropertyName,
                                Value = (DValue) xyzRotation.X,
                                Unit = IfcAttributeFormatter.GetUnitShort(Unit.Angle)
                            },
                            new EditableElementProperty(ATTRIBUTE_NAME_ROTATION_Y, 0)
                            {
                                Name = Resources.YPropertyName,
                                Value = (DValue) xyzRotation.Y,
                                Unit = IfcAttributeFormatter.GetUnitShort(Unit.Angle)
                            },
                            new EditableElementProperty(ATTRIBUTE_NAME_ROTATION_Z, 0)
                            {
                                Name = Resources.ZPropertyName,
                                Value = (DValue) xyzRotation.Z,
                                Unit = IfcAttributeFormatter.GetUnitShort(Unit.Angle)
                            }
                        },
                }
            };
            // Origin properties come first, then rotation, then any subclass properties.
            return originProperties.Concat(rotationProperties).Concat(GetNodeCoordinationAdditionalAttributes(nodeId, version)).ToArray();
        }

        protected abstract List<ElementPropertySet> GetNodeCoordinationAdditionalAttributes(Guid nodeId, DateTime version);

        /// <summary>
        /// Apply changes to element attributes
        /// </summary>
        public void ApplyNodeCoordinationAttributesChanges(Guid nodeNodeId, DateTime version, EditableElementProperty[] editedAttributes)
        {
            Vector3d translation = default;
            Vector3d rotation = default;

            foreach (var attr in editedAttributes)
            {
                switch (attr.UniquePropertyName)
                {
                    case ATTRIBUTE_NAME_ORIGIN_X:
                        translation.X = (double)attr.Value;
                        continue;
                    case ATTRIBUTE_NAME_ORIGIN_Y:
                        translation.Y = (double)attr.Value;
                        continue;
                    case ATTRIBUTE_NAME_ORIGIN_Z:
                        translation.Z = (double)attr.Value;
                        continue;
                    case ATTRIBUTE_NAME_ROTATION_X:
                        rotation.X = (double)attr.Value;
                        continue;
                    case ATTRIBUTE_NAME_ROTATION_Y:
                        rotation.Y = (double)attr.Value;
                        continue;
                    case ATTRIBUTE_NAME_ROTATION_Z:
                        rotation.Z = (double)attr.Value;
                        continue;
                    default:
                        continue;
                }
            }
            // Subclass attributes are applied before the placement is computed and saved.
            ApplyNodeCoordinationAdditionalAttributesChanges(nodeNodeId, version, editedAttributes);
            // Example: 90 degrees becomes π/2 radians.
            rotation *= Math.PI / 180;

            // Cloned so the cached placement stays untouched until EditPlacement compares and
            // replaces it.
            var placement = _placement == null ? ModelPartPlacement.EmptyModelPartPlacement() : (ModelPartPlacement)_placement.Clone();
            placement.SetTranslation(translation);
            placement.SetXYZRotation(rotation);
            var baseOrigin = LocalOriginManager.GetOriginByModelPart(Source);
            var nullTranslation = baseOrigin - ModelPartPlacement.EmptyModelPartPlacement().SetXYZRotation(rotation) * baseOrigin;
            translation += nullTranslation;
            placement.SetTranslation(translation);
            // With no stored placement, an identity result is not written, so opening and saving
            // unchanged values creates no attribute.
            if (_placement == null && placement.IsIdentity())
                return;

            EditPlacement(placement, _modifier);
        }

        protected abstract void ApplyNodeCoordinationAdditionalAttributesChanges(Guid nodeNodeId, DateTime version, EditableElementProperty[] editedAttributes);

        /// <summary>
        /// Each access queries the repository for the type.
        /// </summary>
        public IType BimModelPartType => _repository.GetType("bim_modelPart");
        public IType BimRemarkFolderType => _repository.GetType("bim_modelRemarksFolder");
        public IType BimRelationFolderType => _repository.GetType("bim_relationProxyFolder");

        /// <summary>
        /// Returns an empty list once the remarks subscription is active. Otherwise finds the
        /// remarks folder among the source's children, giving Guid.Empty if there is none, loads it
        /// and lists its children of remark types; a null folder also gives an empty list.
        /// </summary>
        public async Task<List<Guid>> GetRemarksListAsync(IContextThreadDispatcher dispatcher)
        {
            if (_areRemarksInitialized)
                return new List<Guid>();

            var remarksFolderId = Source.TypesByChildren.Where(x => x.Value == BimRemarkFolderType.Id).Select(x => x.Key)
                .FirstOrDefault();
            var folder = await _repository.GetObjectAsync(remarksFolderId, dispatcher);
            return folder?.TypesByChildren.Where(x => _watcher.IsRemarkType(x.Value)).Select(x => x.Key).ToList() ??
                   new List<Guid>();
        }

        #endregion
        #region PrivateMethods
        /// <summary>
        /// Links the part to its related ".ifc" source object and its own newest ".bm" file, then
        /// compares their times. If either is missing, or the source object has no files, it
        /// returns without subscribing. The source object is subscribed to once, so later file
        /// changes rerun the comparison.
        /// </summary>
        protected async Task InitializeSourceFileRelationAsync(IDataObject source, IContextThreadDispatcher dispatcher)
        {
            var ids = source.RelatedSourceFiles.Distinct().ToArray();
            var relatedSources = await _repository.GetObjectsAsync(ids, dispatcher);
            var srcFile = relatedSources.FirstOrDefault(x => x.DisplayName.EndsWith(".ifc"));
            // Reads the current Source property, not the source argument.
            var persistedFile = Source.Files
                    .OrderByDescending(x => x.Created)
                    .FirstOrDefault(x => x.Name.EndsWith(".bm"));

            if (srcFile == null || persistedFile == null)
                return;
            if (!srcFile.Files.Any())
                return;

            // The file picked by latest access time supplies the Created time; the source object's
            // own Created time is used only if none is found.
            var lastSourceFile = srcFile.Files.OrderByDescending(x => x.Accessed).FirstOrDefault();
            _sourceFileModified = lastSourceFile?.Created ?? srcFile.Created;
            _modelPartModified = persistedFile.Created;
            CheckSourceFile();
            if (!_sourceFileInitialized)
            {
                _watcher.Subscribe(srcFile.Id, this);
                _sourceFileInitialized = true;
            }
        }

        /// <summary>
        /// A source file newer than the stored .bm file is reported as an update error; equal or
        /// older times report completion.
        /// </summary>
        private void CheckSourceFile()
        {
            if (_sourceFileModified > _modelPartModified)
                _operationListener.OnUpdateOperationError(Id, Resources.UpdateModelPartErrorText);
            else
                _operationListener.OnOperationComplete(Id);
        }

        /// <summary>
        /// The flag is set only when the folder exists, so a later SubscribeAll retries if the
        /// folder appears.
        /// </summary>
        private void InitializeRemarks()
        {
            if (_areRemarksInitialized) return;
            var remarksFolderId = Source.TypesByChildren.Where(x => x.Value == BimRemarkFolderType.Id).Select(x => x.Key).FirstOrDefault();
            if (remarksFolderId != Guid.Empty)
            {
                _watcher.Subscribe(remarksFolderId, this);
                _areRemarksInitialized = true;
            }
        }

        private void InitializeRelations()
        {
            if (_areRelationsInitialized) return;
            var relationsFolderId = Source.TypesByChildren.Where(x => x.Value == BimRelationFolderType.Id).Select(x => x.Key).FirstOrDefault();
            if (relationsFolderId != Guid.Empty)
            {
                _watcher.Subscribe(relationsFolderId, this);
                _areRelationsInitialized = true;
            }
        }

        /// <summary>
        /// Safe to call repeatedly: each part subscribes at most once until UnsubscribeAll resets
        /// its flag.
        /// </summary>
        public void SubscribeAll()
        {
            InitializeRemarks();
            InitializeRelations();
        }

        /// <summary>
        /// The flags are cleared so a later SubscribeAll subscribes again.
        /// </summary>
        private void UnsubscribeAll()
        {
            _areRelationsInitialized = false;
            _areRemarksInitialized = false;

            _watcher.Unsubscribe();
        }

        private void RemoveRemark(Guid remarkId)
        {
            _updateDataService.DeleteRemarks(this, new[] { remarkId });
        }

        private void RemoveRelation(Guid relationId)
        {
            _updateDataService.DeleteRelations(this, new[] { relationId });
        }


        public abstract IfcNode GetIfcNode(Guid nodeId, DateTime version);

        #endregion


        #region IModelPartChangeWatcherListener

        /// <summary>
        /// Dispatches by object type in a fixed order: relations, the relation folder, remarks,
        /// then files; other valid types are ignored.
        /// </summary>
        void IModelPartChangeWatcherListener.OnBimObjectChanged(IDataObject dataObject)
        {
            if (!_watcher.IsValidModelPartType(dataObject.Type))
                return;

            if (_watcher.IsRelationType(dataObject.Type))
            {
                // A relation with no remaining relations is removed just like a deleted or
                // forbidden one.
                if (_watcher.IsDeletedOrForbidden(dataObject) || !dataObject.Relations.Any())
                    RemoveRelation(dataObject.Id);
                else
                    _updateDataService.AddOrUpdateRelations(this,
                        new[] { dataObject });
                return;
            }

            if (_watcher.IsRelationFolderType(dataObject.Type))
            {
                RelationProxyFolderId = dataObject.Id;
                return;
            }

            if (_watcher.IsRemarkType(dataObject.Type))
            {
                if (_watcher.IsDeletedOrForbidden(dataObject))
                    RemoveRemark(dataObject.Id);
                else
                    _updateDataService.AddOrUpdateRemarks(this,
                        new[] { dataObject });
                return;
            }

            if (_watcher.IsFileType(dataObject.Type))
            {
                // Skipped until InitializeSourceFileRelationAsync has set the model-part time, so
                // no comparison runs against MinValue.
                if (!_watcher.IsDeletedOrForbidden(dataObject) && _modelPartModified != DateTime.MinValue)
                {
                    // Uses the modification time when present, otherwise the creation time.
                    _sourceFileModified = dataObject.ModifiedDate ?? dataObject.Created;
                    CheckSourceFile();
                }
            }
        }

        /// <summary>
        /// Any unavailable object is handled by deleting a remark with its id; a null object is
        /// ignored.
        /// </summary>
        Task IBimObjectChangeWatcherListener.OnBimObjectIsUnavailable(IDataObject obj)
        {
            if (obj == null)
                return Task.CompletedTask;
            RemoveRemark(obj.Id);
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Reads the placement from the storage object's attributes. It returns early only when a
        /// cached placement exists and equals the new one, so the first call always stores the
        /// value and notifies, even a null one.
        /// </summary>
        private void CheckPlacement()
        {
            var placement = GetTransformationStorageDataObject().GetTransformationFromAttributes();
            if (_placement != null && _placement == placement)
                return;

            _placement = placement;
            _updateDataService.OnModelPartPlacementChanged(this, _placement);
        }

        /// <summary>
        /// Uses the raw origin, while the coordination attributes use GetOriginByModelPart.
        /// </summary>
        private void CheckLocalOrigin()
        {
            var localOrigin = LocalOriginManager.GetRawOriginByModelPart(Source);

            if (_localOrigin != localOrigin)
            {
                _localOrigin = localOrigin;
                _updateDataService.OnModelPartLocalOriginChanged(this, _localOrigin);
            }
        }

        /// <summary>
        /// Notifies only on change, but always stores the latest access.
        /// </summary>
        private void CheckAccess()
        {
            var person = _repository.GetCurrentPerson();
            var access = _repository.GetCurrentAccess(Source.Id, person.Id);
            if (_currentAccess != access)
                _updateDataService.OnModelPartAccessChanged(this, access);
            _currentAccess = access;
        }

        /// <summary>
        /// Runs in order: placement, local origin, access, then subclass attributes; SetSource
        /// calls it after each source swap.
        /// </summary>
        protected void CheckAttributes()
        {
            CheckPlacement();
            CheckLocalOrigin();
            CheckAccess();
            CheckAdditionalAttributes();
        }

        protected abstract void CheckAdditionalAttributes();

        /// <summary>
        /// Returns early when the placement equals the cached one; otherwise serializes it into the
        /// bim_transformation attribute of the storage object, applies the edit, then caches it and
        /// notifies.
        /// </summary>
        public void EditPlacement(ModelPartPlacement placement, IObjectModifier modifier)
        {
            if (placement == _placement) return;
            modifier.Edit(GetTransformationStorageDataObject()).SetAttribute("bim_transformation", ModelPartPlacement.Serializer.SerializeToString(placement));
            modifier.Apply();
            _placement = placement;
            _updateDataService.OnModelPartPlacementChanged(this, _placement);
        }

        /// <summary>
        /// Marks the part disposed so IsLoaded reads false; IsInitialized is left as it is.
        /// </summary>
        public virtual void Dispose()
        {
            _watcher?.Dispose();
            _isDisposed = true;
        }

        /// <summary>
        /// Overridable so the placement can be stored on another object; CheckPlacement reads from
        /// it and EditPlacement writes to it.
        /// </summary>
        protected virtual IDataObject GetTransformationStorageDataObject()
        {
            return Source;
        }
    }
}
