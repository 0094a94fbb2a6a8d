/*
 * Adapts the asynchronous model search manager to the synchronous report interface: each call
 * starts the async lookup and blocks the calling thread until the search service is available.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.ReportCommon;
using Welletec.Pilot.Bim.SDK.Search;

namespace Welletec.Pilot.BimViewer.Reports.FastReports
{
    internal class ReportModelSearchManager : IReportModelSearchManager
    {
        private IModelSearchManager _modelSearchManager;

        public ReportModelSearchManager(IModelSearchManager modelSearchManager)
        {
            _modelSearchManager = modelSearchManager;
        }

        public IModelSearchService GetModelPartsSearchService(IEnumerable<Guid> modelPartsIds)
        {
            // GetAwaiter().GetResult() rethrows the task's own exception rather than an
            // AggregateException, so callers see the original failure.
            return _modelSearchManager.GetModelPartsSearchServiceAsync(modelPartsIds).GetAwaiter().GetResult();
        }

        public IModelSearchService GetModelSearchService(Guid modelId)
        {
            return _modelSearchManager.GetModelSearchServiceAsync(modelId).GetAwaiter().GetResult();
        }
    }
}
