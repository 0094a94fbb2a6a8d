/*
 * Runs one collision detection pass for a journal object and writes the merged results and status
 * back to the journal. DetectCollisionsAsync loads the journal's model parts and builds a model
 * search service and a collision search service. It assembles a detector through
 * InitCollisionDetector, keeps only the alive left and right search sets, and runs detection. It
 * then merges the new collisions with the stored ones through CollisionDetectorResultUpdater. Each
 * journal write goes through a fresh collision results modifier from the data source; most helpers
 * apply it only when their setter reports a change. Failures other than cancellation are logged,
 * set on the operation and stored as the journal's error text.
 */
using System.Diagnostics;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ModelSearchService;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using BimServerModelSearchService = Welletec.Pilot.BimServer.Process.ModelSearchService.BimServerModelSearchService;
using SearchSetStateProvider = Welletec.Pilot.BimServer.Process.ModelSearchService.SearchSetStateProvider;
using MetadataStateDataLoader = Welletec.Pilot.Core.MetadataStateDataLoader;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using BimConverters.Core.ServerOperations;

    using Welletec.Pilot.BimServer.CollisionDetector;

    using ParserCore.Data;

    /// <summary>
    /// The detection entry point and the journal state callbacks share this class; the queue calls
    /// OnDetectionOperationCreated and OnDetectionOperationQueuedAsync before a worker later calls
    /// DetectCollisionsAsync.
    /// </summary>
    class CollisionDetector : ICollisionDetectorCore, ICollisionDetectionStateUpdate
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(CollisionDetector));

        private readonly IServerOperationsManager _operationsManager;

        private readonly IDataSource _dataSource;

        private readonly IFileStorage _fileStorage;

        private readonly ICollisionDetectorSettingsReader _settingsReader;

        private readonly IBimSolidStorageFactory _bimSolidStorageFactory;

        private readonly ICoordinationModelService _coordinationModelService;

        private readonly IBimCollisionsDatabaseMergerFactory _collisionsDatabaseMergerFactory;

        public CollisionDetector(
            IDataSource dataSource,
            IServerOperationsManager operationsManager,
            IBimSolidStorageFactory storageFactory,
            IFileStorage fileStorage,
            ICoordinationModelService coordinationModelService,
            IBimCollisionsDatabaseMergerFactory collisionsDatabaseMergerFactory)
        {
            _dataSource = dataSource;
            _operationsManager = operationsManager;
            _bimSolidStorageFactory = storageFactory;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;
            _collisionsDatabaseMergerFactory = collisionsDatabaseMergerFactory;

            // The settings reader is built from the same data source rather than injected;
            // InitCollisionDetector reads per-journal detector parameters through it.
            _settingsReader = new CollisionDetectorSettingsReader(_dataSource);
        }

        public async Task DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSets, List<Guid> rightSearchSets, IOperationBuilder operationBuilder)
        {
            _logger.Info("Collisions detection started");
            
            try
            {
                // Null lists become empty so the check below reports them as an ArgumentException
                // rather than failing on a null reference.
                leftSearchSets ??= Enumerable.Empty<Guid>().ToList();
                rightSearchSets ??= Enumerable.Empty<Guid>().ToList();

                // Model parts are resolved before the search set arguments are checked, so a
                // journal with no model parts fails with its own message first.
                var journalModelParts = _coordinationModelService.GetAllModelParts(objectId, null);

                if (journalModelParts is null)
                {
                    throw new Exception($"can not find model parts for object {objectId}");
                }

                // Keyed by model part Id; two parts with the same Id would make ToDictionary
                // throw, and that exception lands in the generic catch below.
                var modelParts = journalModelParts
                                .Select(x => BimSolidStorageUtils.GetModelPartObject(x, _dataSource))
                                .ToDictionary(x => x.Id, y => y);
                
                if (!leftSearchSets.Any() || !rightSearchSets.Any())
                    throw new ArgumentException("Incorrect arguments: SearchSets");

                var collisionsDatabaseProvider = new CollisionsJournalDatabaseProvider();

                // The three services are disposed in reverse order when the block ends, including
                // when detection throws or is canceled.
                using (var collisionSearchService = new CollisionDetectorSearchService(
                    _dataSource,
                    _fileStorage,
                    collisionsDatabaseProvider,
                    _collisionsDatabaseMergerFactory,
                    _logger))
                using (var modelSearchService = new BimServerModelSearchService(_fileStorage, ProcessUtils.Instance, _logger, _dataSource.GetTypes(BimSystemTypeNames.SearchIndexingTypes()).Select(x => x.Id)))
                using (var detector = InitCollisionDetector(
                    objectId, 
                    modelSearchService, 
                    collisionSearchService, 
                    _bimSolidStorageFactory,
                    modelParts.Values.ToList()))
                {
                    // Only search sets whose state is Alive take part, so requested sets in any
                    // other state are dropped without notice.
                    detector.Parameters.LeftSearchSets = _dataSource
                        .GetObjects(leftSearchSets.ToArray())
                        .Where(x => x.StateInfo.State == ObjectState.Alive)
                        .ToList();
                    detector.Parameters.RightSearchSets = _dataSource
                        .GetObjects(rightSearchSets.ToArray())
                        .Where(x => x.StateInfo.State == ObjectState.Alive)
                        .ToList();

                    // Non-empty id lists can still end up empty here when no requested set is
                    // alive; that case fails the same way as empty arguments.
                    if (!detector.Parameters.LeftSearchSets.Any() || !detector.Parameters.RightSearchSets.Any())
                        throw new ArgumentException("Incorrect arguments: SearchSets instances");

                    var collisionModifier = _dataSource.GetCollisionResultsModifier();
                    // Stored collisions are read before detection runs, and needToCreateSnapshot
                    // is carried through to UpdateResults so the later write can act on it.
                    var oldCollisions = collisionModifier.GetResults(objectId, out var needToCreateSnapshot);
                    var settingsProvider = new ServiceSettingsProvider(new SettingsFilenameProvider());
                    var context = new CollisionDetectionContext(
                        objectId, this, _operationsManager,
                        operationBuilder, settingsProvider.GetSettings())
                    {
                        ModelPartType = _dataSource.GetType("bim_modelPart"),
                        OtherModelPartType = _dataSource.GetType("bim_modelPart_other3Dmodel"),
                        ModelParts = modelParts
                    };

                    // With total 0 the progress helper sends 0 percent, which resets any progress
                    // left from an earlier run.
                    await UpdateJournalProgressAsync(objectId, 0, 0, 0, operationBuilder);

                    // 2% of total detection processing - loading model objects for bim-search system
                    context.ReportProgressAndThrowIfCanceled(2, 0, 0, 2);
                    var collisionDetectorArguments = new BimCollissionDetectorArguments()
                        .WithContext(context)
                        .WithDispose(true);

                    // Detection fills context.Collisions, which the result updater merges with the
                    // stored collisions below.
                    detector.DetectCollision(collisionDetectorArguments);

                    var journal = _dataSource.GetObject(objectId);
                    var metadataStateDataLoader = new MetadataStateDataLoader(() => _dataSource.GetMetadata());
                    var resultUpdater = new CollisionDetectorResultUpdater(_dataSource, journal, new TransitionManager(metadataStateDataLoader));

                    // collissionsTotal counts every stored collision plus each new one added, and
                    // it is saved as the issue count even when nothing else changed.
                    var result = resultUpdater.UpdateResult(oldCollisions, context.Collisions, out var collissionsTotal);
                    await SetTotalIssuesCountAsync(objectId, collissionsTotal);
                    await SetUpdatedAsync(objectId, DateTime.UtcNow);
                    // Results are written when something changed, or when both lists are empty, so
                    // a first run with no collisions still stores an empty result; the only
                    // skipped case is no changes against existing collisions.
                    if (result.Any() || result.Count == 0 && oldCollisions.Count == 0)
                    {
                        collisionModifier = _dataSource.GetCollisionResultsModifier();
                        collisionModifier.UpdateResults(objectId, result, needToCreateSnapshot);
                        await collisionModifier.ApplyAsync();
                    }

                    // A canceled operation keeps its Canceled status; only otherwise is the
                    // journal moved to Completed.
                    if (_operationsManager.GetOperation(operationBuilder.GetOperationId()).Status != ServerOperationStatus.Canceled)
                        await UpdateJournalStateAsync(objectId, ServerOperationStatus.Completed, operationBuilder);
                    
                    _logger.Info("Collisions detection complete");
                }
            }
            catch (OperationCanceledException)
            {
                //ignored
            }
            catch (Exception e)
            {
                // OperationCanceledException is swallowed above without touching the journal;
                // every other failure is logged, marked on the operation and saved as the
                // journal's error message.
                _logger.Error(e);
                operationBuilder.SetErrorStatus(e);
                await SetErrorAsync(objectId, e.Message);
            }
        }
        
        /// <summary>
        /// Посе обработки коллизий на стороне клиента, Pilot-Server в некоторых случаях, не может определить
        /// какой из ModelPartId (т.к. они обрабатываются параллельно, нативно) в конечном итоге осталась 
        /// в результате и обновляет пару, на первые найденные на момент поиска, нативные модели.
        /// В финалочной проверке мы так же не имеем точных данных о нативной обработке.
        /// В то же время, NodeInfoIndexReader содержит нативные идаи моделей и уже обработанных(прошедших ARR) 
        /// объектов этих моделей. В зависимости от правил порядка поиска моделей, можно определить верный модель парт 
        /// классствера. 
        /// </summary>
        public void FixOldCollisionsModelPartConnection(ICollisionResults oldCollisions, INodeInfoIndexReader nodeInfoReader)
        {
            // Each entry pairs a model id in Key with a lookup of node ids in Value.
            var allNodeInfo = nodeInfoReader.GetInfo(null);

            foreach (var col in oldCollisions.OfType<Collision>())
            {
                // Every model is checked, so when a node id appears in more than one model the
                // last match wins; for example a node found in models M1 and then M2 ends up bound
                // to M2.
                foreach (var model in allNodeInfo)
                {
                    if (model.Value.ContainsKey(col.FirstElementId.NodeId))
                    {
                        col.FirstElementId = new IfcNodeId(col.FirstElementId.NodeId, model.Key);
                    }

                    if (model.Value.ContainsKey(col.SecondElementId.NodeId))
                    {
                        col.SecondElementId = new IfcNodeId(col.SecondElementId.NodeId, model.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the detector pipeline: the model search index reader and the collision search
        /// service feed a SearchSetExecutor, which BimModelSearchService wraps. The helper combines
        /// that service with the parent-to-children index for BimCollisionDetector.
        /// </summary>
        public IBimCollisionDetector InitCollisionDetector(
            Guid journalId,
            IBimServerModelSearchService modelSearchService,
            ICollisionSearchService collisionSearchService,
            IBimSolidStorageFactory bimSolidStorageFactory,
            List<INObject> modelParts)
        {

            var detectorParams = _settingsReader.ReadSettings(journalId);

            // Only the first and third readers of the returned tuple are used; a non-empty error
            // is raised as FileNotFoundException after the tuple is read.
            var readers = modelSearchService.BuildReader(modelParts, out string error);
            var modelSearchIndexReader = readers.Item1;
            var parentToChildrenIndexReader = readers.Item3;
            if (!string.IsNullOrEmpty(error))
            {
                throw new FileNotFoundException(error);
            }

            var solver = new SearchSetReferencesSolver(new SearchSetStateProvider(_dataSource));
            var searchService = new BimModelSearchService(
                new SearchSetExecutor(modelSearchIndexReader, collisionSearchService, solver), _logger);

            var helper = new BimCollisionDetectorSearchHelper(parentToChildrenIndexReader, searchService);

            return new BimCollisionDetector(detectorParams, bimSolidStorageFactory, helper);
        }

        public void OnDetectionOperationCreated(Guid objectId, IOperationBuilder operationBuilder)
        {
            // Blocks until the operation id is stored on the journal, because the caller continues
            // synchronously.
            SetOperationIdAsync(objectId, operationBuilder.GetOperationId()).Wait();
        }

        public async Task OnDetectionOperationQueuedAsync(Guid objectId, IOperationBuilder operationBuilder)
        {
            await UpdateJournalStateAsync(objectId, ServerOperationStatus.Queued, operationBuilder);
        }

        /// <summary>
        /// Apply runs only when the setter reports a change; SetTotalIssuesCountAsync and
        /// SetUpdatedAsync follow the same pattern.
        /// </summary>
        private async Task SetOperationIdAsync(Guid journalId, Guid operationId)
        {
            var modifier = _dataSource.GetCollisionResultsModifier();

            if (modifier.SetOperationId(journalId, operationId))
            {
                await modifier.ApplyAsync();
            }
        }

        private async Task SetTotalIssuesCountAsync(Guid journalId, int issuesCount)
        {
            var modifier = _dataSource.GetCollisionResultsModifier();

            if (modifier.SetTotalIssuesCount(journalId, issuesCount))
            {
                await modifier.ApplyAsync();
            }
        }

        private async Task SetUpdatedAsync(Guid journalId, DateTime updated)
        {
            var modifier = _dataSource.GetCollisionResultsModifier();

            if (modifier.SetUpdated(journalId, updated))
            {
                await modifier.ApplyAsync();
            }
        }

        /// <summary>
        /// The operation status changes on every call, while the journal state is persisted only
        /// when UpdateState reports a change.
        /// </summary>
        public async Task UpdateJournalStateAsync(Guid journalId, ServerOperationStatus state, IOperationBuilder operationBuilder)
        {
            operationBuilder.ChangeStatus(state);
            var modifier = _dataSource.GetCollisionResultsModifier();

            if (modifier.UpdateState(journalId, state))
            {
                await modifier.ApplyAsync();
            }
        }

        public async Task UpdateJournalProgressAsync(
            Guid journalId,
            int total,
            int processed,
            int issuesFound,
            IOperationBuilder operationBuilder)
        {
            // Percentage processed, or 0 when total is 0 so there is no division by zero; for
            // example 50 of 200 gives 25, and 1 of 8 gives 12.5, which Convert.ToInt32 rounds to
            // the even value 12.
            var prc = total > 0 ? Convert.ToInt32(((double)processed / total) * 100) : 0;
            operationBuilder.ChangeProgress(prc);
            var modifier = _dataSource.GetCollisionResultsModifier();

            if (modifier.UpdateProgress(journalId, total, processed, issuesFound))
            {
                await modifier.ApplyAsync();
            }
        }

        /// <summary>
        /// Unlike the other setters, the error is applied without checking whether anything
        /// changed.
        /// </summary>
        public async Task SetErrorAsync(Guid journalId, string errorText)
        {
            var modifier = _dataSource.GetCollisionResultsModifier();
            modifier.SetError(journalId, errorText);
            await modifier.ApplyAsync();
        }
    }
}
