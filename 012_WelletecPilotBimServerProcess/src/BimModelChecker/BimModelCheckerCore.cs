/*
 * Runs an information model check for a journal object. CheckModelAsync loads every model part of
 * the coordination model, builds the search services and a checker through InitChecker, turns the
 * journal's folder tree of analytic schemas into check arguments, runs the check and saves the
 * results file. The class also implements IBimModelCheckerStateUpdate, so the context it creates
 * calls back here to write state, progress and errors to the journal. FindAnalyticSchemas stores
 * the folder tree in _schemaStructure and SaveResult reads it later, so FillArguments must run
 * before SaveResult. Checks that run at the same time on one instance share that field. Whatever
 * the outcome, the finally block writes the update time and clears the journal's operation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.BimModelChecker;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ModelSearchService;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;
using SearchSetStateProvider = Welletec.Pilot.BimServer.Process.ModelSearchService.SearchSetStateProvider;
using Welletec.Pilot.DataModifier;
using log4net;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    class BimModelCheckerCore : IBimModelCheckerCore, IBimModelCheckerStateUpdate
    {
        private readonly IServerOperationsManager _operationsManager;
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly INType _schemaType;
        private readonly INType _searchSetType;
        private readonly ICoordinationModelService _coordinationModelService;
        private readonly IBimCollisionsDatabaseMergerFactory _collisionsDatabaseMergerFactory;

        /// <summary>
        /// Filled by FindAnalyticSchemas and read by SaveResult. It stays null, or keeps the
        /// previous run's tree, when the journal does not have exactly one child.
        /// </summary>
        private List<AnalyticSchemaStructure> _schemaStructure;

        private readonly ILog _logger = LogManager.GetLogger(typeof(BimModelCheckerCore));

        public BimModelCheckerCore(IDataSource dataSource, IServerOperationsManager operationsManager, IFileStorage fileStorage, ICoordinationModelService coordinationModelService, IBimCollisionsDatabaseMergerFactory collisionsDatabaseMergerFactory)
        {
            _dataSource = dataSource;
            _operationsManager = operationsManager;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;
            _collisionsDatabaseMergerFactory = collisionsDatabaseMergerFactory;

            // The schema type id is what RecursiveFindSchemas compares against to tell analytic
            // schemas from folders.
            _schemaType = _dataSource.GetType("bim_analyticSchema");
            _searchSetType = _dataSource.GetType("bim_searchSet");
        }


        public async Task CheckModelAsync(Guid journalId, IOperationBuilder operationBuilder)
        {
            _logger.Info("Information model check started");
            // Starts as the start time, so the finally block still has a time to write if the
            // check fails before it completes.
            var updated = DateTime.UtcNow;

            try
            {
                try
                {
                    // Parts are keyed by object id; ToDictionary throws on a duplicate id, and the
                    // outer catch records that as a check error.
                    var geometryObjects = _coordinationModelService.GetAllModelParts(journalId, null)
                                                                   .Select(x =>
                                                                   {
                                                                       return BimSolidStorageUtils.GetModelPartObject(x, _dataSource);
                                                                   })
                                                                   .ToDictionary(x => x.Id, y => y);

                    var journal = _dataSource.GetObject(journalId);
                    

                    var context = new BimModelCheckerContext(journalId, this, _operationsManager, operationBuilder);

                    using (var collisionSearchService = new CollisionDetectorSearchService(_dataSource, _fileStorage, new CollisionsJournalDatabaseProvider(), _collisionsDatabaseMergerFactory, _logger))
                    using (var modelSearchService = new BimServerModelSearchService(_fileStorage, ProcessUtils.Instance, _logger, _dataSource.GetTypes(BimSystemTypeNames.SearchIndexingTypes()).Select(x => x.Id)))
                    using (IBimModelCheckerImpl detector = InitChecker(context, modelSearchService, collisionSearchService, geometryObjects.Values.ToList()))
                    {
                        var model = _coordinationModelService.GetCoordinationModel(journalId);
                        // When no coordination model is found, the result carries Guid.Empty as
                        // its model id.
                        context.ReportModelId(model?.Id ?? Guid.Empty);

                        // Progress is reset to zero before the check starts, so a rerun does not
                        // show the previous run's counters.
                        await UpdateJournalProgressAsync(journalId, 0, 0, 0, 0, operationBuilder);

                        var arguments = new BimModelCheckerArguments();
                        FillArguments(journal, arguments);

                        // Runs synchronously; a cancellation raised through the context leaves
                        // this call as OperationCanceledException.
                        detector.CheckInformationModel(arguments);

                        updated = DateTime.UtcNow;
                        context.ReportUpdated(updated);
                        await SaveResult(journal, context, operationBuilder);

                        // Completed is written only if nothing has marked the operation Cancelled
                        // in the meantime, so a late cancel is not overwritten.
                        if (_operationsManager.GetOperation(operationBuilder.GetOperationId()).Status != ServerOperationStatus.Cancelled)
                        {
                            await UpdateJournalStateAsync(journalId, ServerOperationStatus.Completed, operationBuilder);
                        }
                        _logger.Info("Information model check complete");
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    operationBuilder.SetErrorStatus(ex);
                    // Only the message is stored here, while the context's error paths store the
                    // full exception text.
                    await SetErrorAsync(journalId, ex.Message);
                }
            }
            finally
            {
                // Runs after success, cancellation and error alike. Writing Guid.Empty as the
                // operation id unlinks the journal from the finished operation.
                await SetUpdatedAsync(journalId, updated);
                await SetOperationIdAsync(journalId, Guid.Empty);
            }
        }

        /// <summary>
        /// Expects the journal to have exactly one child, the root folder of schemas. With zero or
        /// two children no schemas are returned, so the check runs with no analytic checks.
        /// </summary>
        private List<INObject> FindAnalyticSchemas(INObject journal)
        {
            if (journal.Children.Count != 1)
            {
                return new List<INObject>();
            }
            // Despite its name, id holds the root folder object, not an identifier.
            var id = _dataSource.GetObject(journal.Children.FirstOrDefault().ObjectId);
            var result = new List<INObject>();
            _schemaStructure = new List<AnalyticSchemaStructure>();
            RecursiveFindSchemas(id, result, _schemaStructure);
            return result;
        }

        private void FillArguments(INObject journal, IBimModelCheckerArguments arguments)
        {
            var checks = new Dictionary<Guid, IBimModelCheckerParameters>();
            var analyticSchemas = FindAnalyticSchemas(journal);
            foreach (var analyticSchema in analyticSchemas)
            {
                // Relations are matched by name prefix, so a name may carry a ":" suffix that
                // ReadSearchInstance reads as the cardinality.
                var applicabilityRelation = analyticSchema.Relations.Where(x => x.Name.StartsWith("bimMCApplicability"));
                var requirementsRelation = analyticSchema.Relations.Where(x => x.Name.StartsWith("bimMCRequirement"));

                // A schema that lacks either kind of relation aborts the whole check;
                // CheckModelAsync catches the exception and records it as a journal error.
                if (!applicabilityRelation.Any() || !requirementsRelation.Any())
                {
                    throw new ArgumentException("Incorrect arguments");
                }

                var requirements = new List<BimModelCheckerSearchSetItemInstance>();
                var applicabilities = new List<BimModelCheckerSearchSetItemInstance>();
                foreach (var dRelation in applicabilityRelation)
                {
                    applicabilities.Add(ReadSearchInstance(dRelation));
                }

                foreach (var dRelation in requirementsRelation)
                {
                    requirements.Add(ReadSearchInstance(dRelation));
                }

                var name = analyticSchema.Attributes["name"]?.ToString();
                var description = analyticSchema.Attributes["description"]?.ToString();
                // The keys are spelled "minOccures" and "maxOccures" and must match the stored
                // attributes. A missing key or a null value gives -1.
                long minOccurs = analyticSchema.Attributes.ContainsKey("minOccures") ? analyticSchema.Attributes["minOccures"]?.IntValue ?? -1 : -1;
                long maxOccurs = analyticSchema.Attributes.ContainsKey("maxOccures") ? analyticSchema.Attributes["maxOccures"]?.IntValue ?? -1 : -1;
                // Dictionary.Add throws if the same schema id is reached twice in the folder tree.
                checks.Add(analyticSchema.Id, new BimModelCheckerParameters
                {
                    Applicabilities = applicabilities,
                    Requirements = requirements,
                    Name = name,
                    Instruction = description,
                    FolderId = analyticSchema.ParentId,
                    MinOccures = minOccurs,
                    MaxOccures = maxOccurs
                });
            }
            arguments.AnalyticSchemaChecks = checks;
        }

        /// <summary>
        /// "bimMCRequirement" with no suffix yields Expected. "bimMCRequirement:X" parses X as a
        /// BimCardinality name and throws if X is not one. A name with two colons splits into three
        /// parts and also falls back to Expected.
        /// </summary>
        private BimModelCheckerSearchSetItemInstance ReadSearchInstance(DRelation relation)
        {
            string[] suffix = relation.Name.Split(":");
            var cardinality = suffix.Count() == 2 ? Enum.Parse<BimCardinality>(suffix[1]) : BimCardinality.Expected;
            return new BimModelCheckerSearchSetItemInstance(_dataSource.GetObject(relation.TargetId), cardinality);
        }

        /// <summary>
        /// Walks the tree depth first. Schema objects go into one flat list and are left out of the
        /// structure tree. Any other child with a "name" attribute becomes a structure node and is
        /// descended into. A child without "name" is skipped together with its whole subtree.
        /// </summary>
        private void RecursiveFindSchemas(INObject folder, List<INObject> schemas, List<AnalyticSchemaStructure> structureNode)
        {
            if (folder.Children.Any())
            {
                foreach (var child in folder.Children)
                {
                    var file = _dataSource.GetObject(child.ObjectId);
                    if(file.TypeId == _schemaType.Id)
                    {
                        schemas.Add(file);
                    }
                    else
                    {
                        if (file.Attributes.ContainsKey("name"))
                        {
                            var name = file.Attributes["name"]?.ToString();
                            var structureParams = new AnalyticSchemaStructure(name, file.Id);
                            structureNode.Add(structureParams);
                            RecursiveFindSchemas(file, schemas, structureParams.Children);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BuildReader indexes the model parts once. A single search service, backed by those
        /// search models, collision search and search-set reference resolution, is shared by the
        /// search helper and the checker itself.
        /// </summary>
        public IBimModelCheckerImpl InitChecker(IBimModelCheckerContext modelCheckerContext, IBimServerModelSearchService modelSearchService, ICollisionSearchService collisionSearchService, List<INObject> modelParts)
        {
            var (searchModels, nodesInfo, _) = modelSearchService.BuildReader(modelParts, out _);

            var searchSetReferencesSolver = new SearchSetReferencesSolver(new SearchSetStateProvider(_dataSource));
            var searchSetBimModelSearchService = new BimModelSearchService(new SearchSetExecutor(searchModels, collisionSearchService, searchSetReferencesSolver), _logger);

            return new BimModelCheckerImpl(new BimModelCheckerSearchHelper(nodesInfo, searchSetBimModelSearchService), modelCheckerContext, searchSetBimModelSearchService);
        }

        /// <summary>
        /// Blocks until the new operation id is written to the journal.
        /// </summary>
        public void OnCheckerOperationCreated(Guid objectId, IOperationBuilder operationBuilder)
        {
            SetOperationIdAsync(objectId, operationBuilder.GetOperationId()).Wait();
        }

        /// <summary>
        /// Attaches the schema tree gathered during FillArguments, stages the results file and
        /// waits until the change set is applied.
        /// </summary>
        public async Task SaveResult(INObject journal, BimModelCheckerContext context, IOperationBuilder operationBuilder)
        {            
            context.ReportSchemaStructure(_schemaStructure);

            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            bimModelCheckModifier.SetResults(journal, context.Result);

            await bimModelCheckModifier.ApplyAsync();
        }

        public async Task OnCheckerOperationQueuedAsync(Guid objectId, IOperationBuilder operationBuilder)
        {
            await UpdateJournalStateAsync(objectId, ServerOperationStatus.Queued, operationBuilder);
        }

        /// <summary>
        /// The modifier returns false when the stored value already matches, so no empty change set
        /// is applied. The same pattern holds for SetUpdatedAsync, UpdateJournalStateAsync and
        /// UpdateJournalProgressAsync.
        /// </summary>
        private async Task SetOperationIdAsync(Guid journalId, Guid operationId)
        {
            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            if (bimModelCheckModifier.SetOperationId(journalId, operationId))
            {
                await bimModelCheckModifier.ApplyAsync();
            }
        }

        private async Task SetUpdatedAsync(Guid journalId, DateTime updated)
        {
            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            if (bimModelCheckModifier.SetUpdated(journalId, updated))
            {
                await bimModelCheckModifier.ApplyAsync();
            }
        }
        public async Task UpdateJournalStateAsync(Guid journalId, ServerOperationStatus state, IOperationBuilder operationBuilder)
        {
            // The operation status changes on every call, even when the journal attribute already
            // holds this state.
            operationBuilder.ChangeStatus(state);

            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            if (bimModelCheckModifier.UpdateState(journalId, state))
            {
                await bimModelCheckModifier.ApplyAsync();
            }
        }
        public async Task UpdateJournalProgressAsync(Guid journalId, int total, int processed, int successes, int failed, IOperationBuilder operationBuilder)
        {
            // Percent of items processed, rounded: 7 of 9 gives 77.8 and then 78. Math.Round
            // rounds halves to even, so 1 of 8 gives 12.5 and then 12. A total of 0 gives 0
            // instead of dividing by zero.
            var progress = total > 0 ? Convert.ToInt32(Math.Round((double)processed / total * 100)) : 0;
            operationBuilder.ChangeProgress(progress);

            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            if (bimModelCheckModifier.UpdateProgress(journalId, total, processed, successes, failed))
            {
                await bimModelCheckModifier.ApplyAsync();
            }
        }
        /// <summary>
        /// The change is applied on every call, with no check of the stored value first.
        /// </summary>
        public async Task SetErrorAsync(Guid journalId, string errorText)
        {
            var bimModelCheckModifier = _dataSource.GetBimModelCheckModifier();
            bimModelCheckModifier.SetError(journalId, errorText);
            await bimModelCheckModifier.ApplyAsync();
        }
    }
}
