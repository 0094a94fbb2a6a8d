/*
 * Collects the outcome of one model check run and links the checker to the journal object and its
 * server operation. The Report methods fill a single BimModelCheckResults, which the caller saves
 * once the check ends. ThrowIfCanceled and ReportProgressAndThrowIfCanceled poll the operation for
 * a cancellation request and push state and progress through IBimModelCheckerStateUpdate. Each
 * async update is blocked on with Wait. Any failure while reporting progress is logged and written
 * to the operation and the journal, then rethrown as OperationCanceledException, so the checker
 * stops the same way it does on cancel.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;
using Welletec.Pilot.BimServer.BimModelChecker;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ModelSearchService;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    class BimModelCheckerContext : IBimModelCheckerContext
    {
        private readonly Guid _journalId;
        private readonly IBimModelCheckerStateUpdate _detectionStateUpdate;
        private readonly IServerOperationsManager _operationsManager;
        private readonly IOperationBuilder _operationBuilder;
        private readonly BimModelCheckResults _result = new BimModelCheckResults();

        /// <summary>
        /// The logger is keyed to BimModelCheckerCore, so entries from the context and the core
        /// appear under one logger name.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(BimModelCheckerCore));

        public BimModelCheckerContext(Guid journalId, IBimModelCheckerStateUpdate detectionStateUpdate, IServerOperationsManager operationsManager, IOperationBuilder operationBuilder)
        {
            _journalId = journalId;
            _detectionStateUpdate = detectionStateUpdate;
            _operationsManager = operationsManager;
            _operationBuilder = operationBuilder;
        }

        public BimModelCheckResults Result => _result;

        public void ReportModelId(Guid modelId)
        {
            _result.ModelId = modelId;
        }

        public void ReportUpdated(DateTime updateDateTime)
        {
            _result.Updated = updateDateTime;
        }

        public void ReportSchemaStructure(List<AnalyticSchemaStructure> schemaStructure)
        {
            _result.AnalyticSchemaStructureNode = schemaStructure;
        }

        public void ReportCounters(int successed, int failed)
        {
            _result.TotalSuccessed = successed;
            _result.TotalFailed = failed;
        }

        public void ReportResult(AnalyticSchemaCheckResult checkResult)
        {
            _result.AnalyticSchemaResults.Add(checkResult);
        }

        /// <summary>
        /// The journal state is set to Cancelled before throwing, so the stored state is already
        /// correct when the caller catches the exception and ignores it.
        /// </summary>
        public void ThrowIfCanceled()
        {
            var id = _operationBuilder.GetOperationId();
            if (_operationsManager.IsOperationCancellationRequested(id))
            {
                _detectionStateUpdate.UpdateJournalStateAsync(_journalId, ServerOperationStatus.Cancelled, _operationBuilder).Wait();
                throw new OperationCanceledException();
            }
        }

        public void ReportProgressAndThrowIfCanceled(int totalCount, int progressCount, int successes, int failed, int state)
        {
            try
            {
                ThrowIfCanceled();

                // A state of -1 means the journal state is left unchanged; any other value is cast
                // straight to ServerOperationStatus without a range check.
                if (state != -1)
                {
                    _detectionStateUpdate.UpdateJournalStateAsync(_journalId, (ServerOperationStatus)state, _operationBuilder).Wait();
                }

                _detectionStateUpdate.UpdateJournalProgressAsync(_journalId, totalCount, progressCount, successes, failed, _operationBuilder).Wait();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _operationBuilder.SetErrorStatus(ex);
                _detectionStateUpdate.SetErrorAsync(_journalId, ex.ToString()).Wait();
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Unlike the progress path, this records the error on the operation and the journal but
        /// does not throw, so the checker can carry on after a failure.
        /// </summary>
        public void ReportError(Exception e)
        {
            _logger.Error(e);
            _operationBuilder.SetErrorStatus(e);
            _detectionStateUpdate.SetErrorAsync(_journalId, e.ToString()).Wait();
        }
    }
}
