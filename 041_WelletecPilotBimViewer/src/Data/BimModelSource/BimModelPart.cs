/*
 * Loads a BIM model part's scene nodes and tessellations from local cache databases, one per
 * snapshot, and builds each cache by downloading that snapshot's version files and merging them
 * in. LoadVersion finds the snapshot whose range covers the requested time. On first use it builds
 * that snapshot's cache through the cache initialization service and opens a reader. It then
 * streams nodes and tessellations in parallel batches to the update data service.
 * _selectedSnapshot and the scene cache's loaded node set persist between calls. Switching
 * snapshot clears the scene and reloads from the beginning, while staying on the same snapshot
 * loads only the changes between the two versions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Welletec.Pilot.BimIds;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimMergers;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.SDK;
using BimProperties = Welletec.Pilot.BimUtils.Properties;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// Model part backed by ".bm" version files. It serves the scene, the version diff, attributes
    /// and node history from per-snapshot cache databases kept in ModelPartDirectory.
    /// </summary>
    internal class BimModelPart : ModelPartBase, Welletec.Pilot.BimUtils.Database.IModelPartInfo, IModelPartStorage
    {
        private readonly IFileProvider _fileProvider;
        private readonly IFilesInUseContainer _filesInUseContainer;
        /// <summary>
        /// Resolves the on-disk locations of snapshot cache databases and downloaded merge files.
        /// It is keyed by repository database id, coordination model id and model part id.
        /// </summary>
        internal readonly IModelPartDirectory ModelPartDirectory;
        /// <summary>
        /// LoadedNodes holds the ids of nodes currently in the scene; its values are unused. It
        /// drives removal of nodes and remarks when the part is unloaded or the snapshot changes.
        /// </summary>
        private readonly SceneCache _sceneCache;
        private readonly IBimCacheInitializationService _bimCacheSyncService;

        /// <summary>
        /// Snapshot whose nodes are currently in the scene; Guid.Empty means nothing is loaded yet.
        /// It decides whether a load is a delta or a full reload.
        /// </summary>
        private Guid _selectedSnapshot = Guid.Empty;

        protected BimModelPart(IDataObject modelPart, IObjectsRepository repository, IObjectModifier modifier, IUpdateDataService updateDataService,
            IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher, IExceptionListener exceptionListener, IFileProvider fileProvider, 
            IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheSyncService, Guid coordinationModelId,
            IRebuildOperationsListener operationListener) :
            base(modelPart, repository, modifier, updateDataService, watcher, exceptionListener, ".bm", operationListener)
        {
            _fileProvider = fileProvider;
            _filesInUseContainer = filesInUseContainer;
            ModelPartDirectory = new ModelPartDirectory(_repository.GetDatabaseId(), coordinationModelId, modelPart.Id, FileExtension, true);
            _sceneCache = new SceneCache();
            _bimCacheSyncService = bimCacheSyncService;
        }

        public static BimModelPart Create(IDataObject modelPart, IObjectsRepository repository, IObjectModifier modifier,
                IUpdateDataService updateDataService, IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher,
                IExceptionListener exceptionListener, IFileProvider fileProvider, IFilesInUseContainer filesInUseContainer,
                IBimCacheInitializationService bimCacheSyncService, Guid coordinationModelId, IRebuildOperationsListener operationListener)
        {
            // The constructor is protected, so instances come from here. Attributes are checked
            // before the part is handed out.
            var that = new BimModelPart(modelPart, repository, modifier, updateDataService, watcher, exceptionListener, fileProvider, filesInUseContainer,
                bimCacheSyncService, coordinationModelId, operationListener);

            that.CheckAttributes();

            return that;
        }

        public override async Task LoadVersion(DateTime versionFrom, DateTime versionTo, CancellationTokenTaskSource tokenCts, Dictionary<IfcNodeId, (ColorS, bool)> styleState, BimProgress progressStep = null)
        {
            // A missing or already cancelled token ends the load quietly, without loading anything
            // and without an error.
            if (tokenCts == null || tokenCts.IsCancellationRequested)
                return;
            if (!IsInitialized)
                throw new Exception("Cannot open " + ModelPartName + ", initialization not completed");

            // With no snapshots there is nothing to show. This check also protects
            // IsNeedToBeUnloaded, which reads the first snapshot directly.
            if (!Snapshots.Any())
                return;

            // The requested time is earlier than the part's first file. Every loaded node and its
            // remarks leave the scene, and the loaded set is emptied.
            if (IsNeedToBeUnloaded(versionTo))
            {
                _updateDataService.RemoveNodesAsync(_sceneCache.LoadedNodes.Keys.ToList(), true);
                _updateDataService.CleanRemarks(_sceneCache.LoadedNodes.Keys.ToList());
                _sceneCache.LoadedNodes.Clear();
                return;
            }

            BimModelPartSnapshotContext context = GetSnapshotContext(versionTo);

            // No snapshot applies to this time (see FindReaderByVersion), so the scene is left as
            // it is.
            if (context == null)
                return;

            if (!context.IsReady)
            {
                // The cache build is run through the initialization service, keyed by snapshot id.
                // Only afterwards is a reader opened over the finished database.
                await _bimCacheSyncService.RunSingle(context.SnapshotId, () => InitSnapshotCache(context));
                BuildReader(context);
            }

            var effectiveVersionTo = versionTo;
            // Example: the scene holds snapshot A and the request resolves to snapshot B, so from
            // becomes MinValue and B's full history up to versionTo is loaded. If the request
            // stays on A, only the changes between versionFrom and versionTo are read.
            var effectiveVersionFrom = _selectedSnapshot != context.SnapshotId ? DateTime.MinValue : versionFrom;

            // The old snapshot's nodes are cleared only when a different snapshot was shown
            // before. On the very first load the scene is empty and this is skipped.
            if (_selectedSnapshot != Guid.Empty && _selectedSnapshot != context.SnapshotId)
            {
                _updateDataService.RemoveNodes(_sceneCache.LoadedNodes.Keys.ToList(), true);
                _updateDataService.CleanRemarks(_sceneCache.LoadedNodes.Keys.ToList());
                _sceneCache.LoadedNodes.Clear(); 
            }
            // The count sizes the batches and sets the progress denominator. When it is zero, both
            // loads are replaced by completed tasks.
            var nodesToLoad = context.Reader.GetNodesCount(effectiveVersionFrom, effectiveVersionTo);

            var loadTessellationTask = nodesToLoad > 0 ? GetTessellations(effectiveVersionFrom, effectiveVersionTo, nodesToLoad, tokenCts, context) : Task.CompletedTask;
            var loadNodesTask = nodesToLoad > 0 ? GetNodes(effectiveVersionFrom, effectiveVersionTo, nodesToLoad, tokenCts, context, styleState, progressStep) : Task.CompletedTask;

            // The snapshot is recorded before the batches finish. A later call therefore treats it
            // as loaded even if this load is still running or gets cancelled.
            _selectedSnapshot = context.SnapshotId;

            await Task.WhenAll(loadNodesTask, loadTessellationTask);
        }

        private BimModelPartSnapshotContext GetSnapshotContext(DateTime revision)
        {
            if (!Snapshots.Any())
                return null;

            return FindReaderByVersion(revision);
        }

        private bool IsNeedToBeUnloaded(DateTime revision)
        {
            // Only the first snapshot's first version file is checked. A revision before its
            // creation time means the part did not exist yet.
            if (Snapshots.First().Versions.First().File.Created > revision)
                return true;
            return false;
        }

        private BimModelPartSnapshotContext FindReaderByVersion(DateTime revision)
        {
            // The first snapshot whose range includes the revision wins.
            var readerContext = Snapshots.ToList().FirstOrDefault(x => x.Range.Includes(revision));
            if (readerContext != null)
            {
                return readerContext;
            }

            // Otherwise the snapshot with the latest start is used when, by Range.LessThan, the
            // revision lies after its range. Any other revision, for example one before every
            // range, yields null.
            var lastReaderContext = Snapshots.ToList().OrderByDescending(x => x.Range.Start).FirstOrDefault();
            if (lastReaderContext != null && lastReaderContext.Range.LessThan(revision))
            {
                return lastReaderContext;
            }

            return null;
        }

        private Task GetNodes(DateTime versionFrom, DateTime versionTo, int nodesToLoad, CancellationTokenTaskSource tokenTcs,
            BimModelPartSnapshotContext context, Dictionary<IfcNodeId, (ColorS color, bool isVisible)> styleState, BimProgress progressStep = null)
        {
            // Example: 12000 nodes give batches of 2400, so five batches. 3000 nodes give
            // max(1000, 600) = 1000, so three batches.
            var batchSize = Math.Max(1000, nodesToLoad / 5);
            var token = tokenTcs.Token;

            // Racing the batches against the cancel task lets the caller resume as soon as
            // cancellation is signalled, without waiting for batches already running.
            var cancelTask = tokenTcs?.CancelTask ?? Task.FromCanceled(token);
            var batches = context.Reader.GetIfcNodesByVersion(versionFrom, versionTo).Batch(batchSize, token).Select(nodes => Task.Run(() =>
                {
                    // Each batch runs on the thread pool. An exception inside the try goes to the
                    // exception listener, so one failed batch does not fault the others.
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        // The local origin is read again for every batch from the current Source
                        // before the nodes are placed.
                        _localOrigin = LocalOriginManager.GetRawOriginByModelPart(Source);
                        foreach (var node in nodes)
                        {
                            if (node.IsRootNode())
                            { 
                                // The root node is kept as ProjectNode, re-parented to this part's
                                // ParentId. GetIfcNode falls back to it when no reader is ready.
                                ProjectNode = node.WithParentId(ParentId);
                                IfcProjectId = node.Guid;
                            }

                            // Saved style state overrides a node's colour. VisibleOnScreen is set
                            // to the inverse of the stored flag.
                            if (styleState != null
                            && styleState.TryGetValue(node.Id(), out var data))
                                {
                                node.StyledColor = ColorExtentions.SerializeColor(data.color.A, data.color.R, data.color.G, data.color.B);
                                node.VisibleOnScreen = !data.isVisible;
                                }

                            if (node.IsNodeRemoved())
                                {
                                // Batches run in parallel and share LoadedNodes. Removed nodes are
                                // dropped from it and every other node is recorded, so a later
                                // unload knows what to remove.
                                _sceneCache.LoadedNodes.TryRemove(node.Id(), out var val);
                                }
                                else
                                {
                                _sceneCache.LoadedNodes[node.Id()] = 0;
                            }
                        }
                        // When no placement is set, an empty placement is used so that nodes can
                        // still be added.
                        _updateDataService.AddOrUpdateNodes(nodes, _localOrigin, Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
                        _updateDataService.UpdateRemarksVisibility(nodes, false);
                        _updateDataService.UpdateIssues(nodes);
                        if (progressStep != null)
                        {
                            // Each batch reports its share of the total. For example, 2400 of
                            // 12000 nodes adds 0.2.
                            _updateDataService.ReportProgress(progressStep
                                .WithProgress((double)nodes.Count / nodesToLoad)
                                .WithMessage(string.Format(Resources.SceneLoadingHeader, progressStep.GetLoadingProgress())));
                        }
                    }
                    catch (Exception e)
                    {
                        _exceptionListener.HandleError(e);
                    }

                }, token));

            return Task.WhenAny(Task.WhenAll(batches), cancelTask);
        }

        private Task GetTessellations(DateTime versionFrom, DateTime versionTo, int nodesToLoad, CancellationTokenTaskSource tokenTcs, BimModelPartSnapshotContext context)
        {
            var token = tokenTcs.Token;

            var cancelTask = tokenTcs?.CancelTask ?? Task.FromCanceled(token);


            return Task.Run(() =>
            {
                // Tessellation batches are sized from the node count, with a floor of 500. For
                // example, 12000 nodes give batches of 2400.
                var batchSize = Math.Max(500, nodesToLoad / 5);

                var batches = context.Reader.GetTessellations(versionFrom, versionTo).Batch(batchSize, token)
                    .Select(data => Task.Run(() =>
                    {
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            _updateDataService.AddOrUpdateTessellations(data);
                        }
                        catch (Exception e)
                        {
                            _exceptionListener.HandleError(e);
                        }

                    }, token));

                // Task.Run unwraps this returned task, so the caller's task completes when all
                // batches finish or cancellation is signalled.
                return Task.WhenAny(Task.WhenAll(batches), cancelTask);
            }, token);
        }

        protected override async Task<BimModelPartVersionsDiffResult> GetVersionDiffAsync(DateTime actualVersion, DateTime versionToCompare)
        {
            // versionToCompare is the other side of the comparison; only its snapshot is built on
            // demand here.
            BimModelPartSnapshotContext contextTo = FindReaderByVersion(versionToCompare);
            BimModelPartSnapshotContext contextFrom = FindReaderByVersion(actualVersion);

            if (contextTo != null && !contextTo.IsReady)
            {
                await _bimCacheSyncService.RunSingle(contextTo.SnapshotId, () => InitSnapshotCache(contextTo));
                BuildReader(contextTo);
            }

            // Nothing to compare against while the actual version has a snapshot, so every node of
            // the actual version counts as added.
            if (contextTo == null && contextFrom != null)
            {
                return FindDiffAddedCase(contextFrom, actualVersion);
            }
            else if (contextFrom == null)
            {
                // Without a snapshot for the actual version the diff is empty, whatever the
                // compared side holds.
                return BimModelPartVersionsDiffResult.Empty;
            }

            return FindDiffCommonCase(contextFrom, contextTo, actualVersion, versionToCompare);
        }

        /// <summary>
        /// Called whenever context for compare versions lays before actual version
        /// </summary>
        /// <param name="contextFrom">Context that corresponds to version before</param>
        /// <param name="actualVersion">Current actual version</param>
        /// <returns>Diff that considered all objects from version before as added ones</returns>
        private BimModelPartVersionsDiffResult FindDiffAddedCase(BimModelPartSnapshotContext contextFrom, DateTime actualVersion)
        {
            var tessellationsFrom = contextFrom.Reader
                .GetTessellations(DateTime.MinValue, actualVersion)
                .ToDictionary(x => x.Id);

            var nodesFrom = contextFrom.Reader
                .GetIfcNodesByVersion(DateTime.MinValue, actualVersion)
                .Where(x => !x.IsNodeRemoved())
                .ToList();

            // Only the added list is filled. The removed, common and lookup collections are empty,
            // so no node can appear as changed.
            return GetVersionDiffCore(nodesFrom, new List<IfcNode>(), new List<IfcNodeId>(), new Dictionary<IfcNodeId, IfcNode>(), new Dictionary<IfcNodeId, IfcNode>(), tessellationsFrom);
        }

        /// <summary>
        /// Diff algorithm exactly
        /// </summary>
        /// <param name="contextFrom">Context that corresponds to version before</param>
        /// <param name="contextTo">Context that corresponds to version that should be compared</param>
        /// <param name="actualVersion">Current actual version</param>
        /// <param name="versionToCompare">Version that should be compared</param>
        /// <returns>Diff between version before and version compared</returns>
        private BimModelPartVersionsDiffResult FindDiffCommonCase(BimModelPartSnapshotContext contextFrom,
            BimModelPartSnapshotContext contextTo,
            DateTime actualVersion,
            DateTime versionToCompare)
        {
            var tessellationsFrom = contextFrom.Reader
                .GetTessellations(DateTime.MinValue, actualVersion);

            var nodesFrom = contextFrom.Reader
                .GetIfcNodesByVersion(DateTime.MinValue, actualVersion)
                .Where(x => !x.IsNodeRemoved())
                .ToDictionary(x => x.Id());

            var tessellationsTo = contextTo.Reader
                .GetTessellations(DateTime.MinValue, versionToCompare);

            var nodesTo = contextTo.Reader
                .GetIfcNodesByVersion(DateTime.MinValue, versionToCompare)
                .Where(x => !x.IsNodeRemoved())
                .ToDictionary(x => x.Id());


            // Added and removed are named from the actual version's side. Example: actual {A,B}
            // and compared {B,C} give added A, removed C and common B.
            var allCurrentIds = new HashSet<IfcNodeId>(nodesTo.Keys);

            var allOlderIds = new HashSet<IfcNodeId>(nodesFrom.Keys);

            var addedIds = allOlderIds.Except(allCurrentIds);
            var removedIds = allCurrentIds.Except(allOlderIds);
            var samePartIds = allOlderIds.Intersect(allCurrentIds);


            // Attributes are loaded only for nodes present on both sides, since only those can be
            // reported as changed. Each side is read from its own snapshot and version.
            foreach (var id in samePartIds)
            {
                var fromNode = nodesFrom[id];
                var toNode = nodesTo[id];

                fromNode.Attributes = contextFrom.Reader.GetIfcNodeAttributes(fromNode.Guid, actualVersion);
                toNode.Attributes = contextTo.Reader.GetIfcNodeAttributes(toNode.Guid, versionToCompare);
            }

            var nodesAdded = addedIds.Select(x => nodesFrom[x]).ToList();

            var nodesRemoved = removedIds.Select(x => nodesTo[x]).ToList();

            // Tessellations from both versions are merged by Id. On a shared Id the compared
            // version's entry replaces the actual one.
            var bufferTessellations = new Dictionary<Guid, Tessellation>();

            foreach (var tessellation in tessellationsFrom)
            {
                bufferTessellations[tessellation.Id] = tessellation;
            }

            foreach (var tessellation in tessellationsTo)
            {
                bufferTessellations[tessellation.Id] = tessellation;
            }

            return GetVersionDiffCore(nodesAdded, nodesRemoved, samePartIds.ToList(), nodesFrom, nodesTo, bufferTessellations);
        }

        protected override IEnumerable<IfcNode> GetIfcNodesByVersion(DateTime versionFrom, DateTime versionTo)
        {
            // Unlike LoadVersion, this never builds a cache; an unready snapshot yields no nodes.
            // It uses the same delta-or-full rule against _selectedSnapshot.
            BimModelPartSnapshotContext context = GetSnapshotContext(versionTo);
            if (context == null || !context.IsReady)
                return Array.Empty<IfcNode>();

            var effectiveVersionTo = versionTo;
            var effectiveVersionFrom = _selectedSnapshot != context.SnapshotId ? DateTime.MinValue : versionFrom;

            return context.Reader.GetIfcNodesByVersion(effectiveVersionFrom, effectiveVersionTo);
        }

        public override IEnumerable<IfcNode> GetNodeHistoryFromActualSnapshot(Guid nodeId, DateTime version, int latestTop = int.MaxValue)
        {
            var history = new List<IfcNode>();
            if (Snapshots == null || !Snapshots.Any())
                return history;

            // History is always read from the last snapshot in the list, whichever snapshot covers
            // the given version.
            var context = Snapshots.Last();
            history.AddRange(context.Reader.GetNodeHistory(nodeId, version, latestTop));

            return history;
        }

        public override void BuildCache()
        {
            if (!Snapshots.Any())
                return;

            // Only the last snapshot is built here, synchronously and without going through the
            // initialization service.
            var context = Snapshots.Last();
            InitSnapshotCache(context);
            BuildReader(context);
        }

        private void BuildReader(BimModelPartSnapshotContext snapshot)
        {
            // Returning early on a ready snapshot stops a second reader being opened over the same
            // cache.
            if (snapshot.IsReady)
                return;

            var cachePath = ModelPartDirectory.GetSnapshotCachePath(snapshot.SnapshotId);

            // The cache database is marked as in use once, because the path is checked before it
            // is added.
            if (_filesInUseContainer != null && !_filesInUseContainer.GetFilesInUse().Contains(cachePath))
                _filesInUseContainer.AddFileInUse(cachePath);

            snapshot.WithReader(new ModelPartDatabaseReader(cachePath, this));
        }

        private void InitSnapshotCache(BimModelPartSnapshotContext snapshot)
        {
            var merger = new BimDatabaseMerger();

            var cachePath = ModelPartDirectory.GetSnapshotCachePath(snapshot.SnapshotId);
            // The existing cache database is validated and opened for writing. Its latest node
            // version tells which files are already merged, so a rebuild only appends newer ones.
            using (var dbWriter = merger.ValidateCache(cachePath, this))
            {
                var actualVersionInDatabase = dbWriter.GetLatestNodeVersion();

                foreach (var fileVersion in snapshot.Versions)
                {
                    var destination = ModelPartDirectory.GetFileToMergePath(fileVersion.File);

                    // The merge file is marked in use for its download and merge. The finally
                    // block releases it on skip, success or failure.
                    _filesInUseContainer?.AddFileInUse(destination);

                    try
                    {
                        if (IsAlreadyMerged(fileVersion.File, actualVersionInDatabase))
                            continue;

                        // The file is downloaded only when its creation time is later than the
                        // newest version already in the database.
                        DownloadFile(fileVersion.File, destination);
                        merger.Merge(destination, dbWriter, this, true);
                    }
                    finally
                    {
                        _filesInUseContainer?.RemoveFileInUse(destination);
                    }
                }
                // Indexes are created after all merges, so inserts are not slowed by index upkeep.
                if (Snapshots.Any())
                    dbWriter.CreateIndexes();
            }
        }

        private void DownloadFile(IFile file, string destination)
        {
            using (var inputStream = _fileProvider.OpenRead(file))
            using (var outputStream = new FileStream(destination, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // The input is rewound so the whole file is copied; this needs a seekable stream.
                inputStream.Seek(0, SeekOrigin.Begin);
                inputStream.CopyTo(outputStream);
            }
        }

        private bool IsAlreadyMerged(IFile file, DateTime actualNodeVersionInDatabase)
        {
            // The format round-trip cuts Created to millisecond precision. For example,
            // 12:00:00.1234567 becomes 12:00:00.123, so extra ticks do not make a file look newer
            // than the version stored from it. Equal or earlier means merged.
            var isAlreadyMerged = DateTime.ParseExact(file.Created.ToString("yyyyMMddHHmmssFFF"), "yyyyMMddHHmmssFFF", CultureInfo.InvariantCulture)
                .CompareTo(actualNodeVersionInDatabase) <= 0;

            return isAlreadyMerged;
        }

        public override ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime version)
        {
            var node = GetIfcNode(nodeId, version);

            // The root node's common set also carries the source creation time and the part's
            // modification time.
            var commonSet = node != null && node.IsRootNode()
                ? (node?.CommonAttributes(string.Format(Resources.CommonPropertiesFormatString, "Common_Properties"), Source.Created, _modelPartModified))
                : node?.CommonAttributes(string.Format(Resources.CommonPropertiesFormatString, "Common_Properties"));

            // In the WholeProps state only the common set is returned, with no IFC property sets
            // read.
            if (ModelPartState.state == ModelPartLoadingState.WholeProps)
                return new[] { commonSet };

            var context = GetSnapshotContext(version);
            // Without a ready snapshot nothing is returned, not even the common set.
            if (context == null || !context.IsReady)
                return Array.Empty<ElementPropertySet>();

            var ifcSets = context.Reader.GetIfcNodeAttributes(nodeId, version);
            // Known category sets are renamed in place before the common set is appended.
            SetLocalizedSpecialCategoryNames(ifcSets);
            return ifcSets.Concat(new[] { commonSet }).ToArray();
        }

        private static void SetLocalizedSpecialCategoryNames(IEnumerable<ElementPropertySet> sets)
        {
            // Only names listed by CategoriesToBeLocalized are candidates. Each renamed one passes
            // its original name as the format argument.
            var localizated = sets.Where(x => BimProperties.CategoriesToBeLocalized().Contains(x.Name)).ToList();

            foreach (var propertySet in localizated)
            {
                switch (propertySet.Name)
                {
                    case "Pset_GeometryInformation":
                        propertySet.Name = string.Format(Resources.GeometryInformationCategoryFormatString, "Pset_GeometryInformation");
                        break;
                    case "Pset_ElementInformation":
                        propertySet.Name = string.Format(Resources.ElementInformationCategoryFormatString, "Pset_ElementInformation");
                        break;
                    case "Pset_FileInformation":
                        propertySet.Name = string.Format(Resources.FileInformationCategoryFormatString, "Pset_FileInformation");
                        break;
                    case "TrueNorth":
                        propertySet.Name = string.Format(Resources.TrueNorthCategoryFormatString, "TrueNorth");
                        break;
                }
            }
        }

        protected override List<ElementPropertySet> GetNodeCoordinationAdditionalAttributes(Guid nodeId, DateTime version)
        {
            // This part type adds no coordination attributes of its own.
            return new List<ElementPropertySet>();
        }

        public override IfcNode GetIfcNode(Guid nodeId, DateTime version)
        {
            var context = GetSnapshotContext(version);
            // With no ready snapshot, only the cached project node can be answered by Guid.
            if (context == null || !context.IsReady)
                if (ProjectNode.Guid == nodeId)
                    return ProjectNode;
                else
                    return null;
    
            return context.Reader.GetNode(nodeId, version);
        }

        protected override void ApplyNodeCoordinationAdditionalAttributesChanges(Guid nodeNodeId, DateTime version, EditableElementProperty[] editedAttributes)
        {
        }

        protected override void OnModelPartUnloaded(bool permanent)
        {
            base.OnModelPartUnloaded(permanent);

            // A permanent unload also deletes the part's cache directory. A temporary unload keeps
            // it for reuse.
            if (permanent)
                ModelPartDirectory.Clear();
        }

        protected override void OnVersionAdded()
        {
            base.OnVersionAdded();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Every reader is closed and every cache database is released from the in-use list.
            foreach (var snapshotContext in Snapshots.ToList())
            {
                snapshotContext.DestroyReader();

                var cachePath = ModelPartDirectory.GetSnapshotCachePath(snapshotContext.SnapshotId);
                _filesInUseContainer?.RemoveFileInUse(cachePath);
            }
            _bimStylesHolder = null;
        }

        protected override void CheckAdditionalAttributes()
        {
        }

        /// <summary>
        /// Readers are closed and files released before the directory is cleared, so no open handle
        /// remains on deleted files.
        /// </summary>
        public override void DropCache(bool restore = false)
        {
            foreach (var snapshotContext in Snapshots.ToList())
            {
                snapshotContext.DestroyReader();

                var cachePath = ModelPartDirectory.GetSnapshotCachePath(snapshotContext.SnapshotId);
                _filesInUseContainer?.RemoveFileInUse(cachePath);
            }
            ModelPartDirectory.Clear();

            // With restore set, every snapshot's cache and reader are rebuilt synchronously.
            // BuildCache, by contrast, rebuilds only the last one.
            if (restore)
                foreach (var snapshotContext in Snapshots)
                {
                    InitSnapshotCache(snapshotContext);
                    BuildReader(snapshotContext);
                }
        }
    }
}
