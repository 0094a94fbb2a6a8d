/*
 * Runs each analytic schema check against the indexed model and reports per-schema results and
 * running totals through the context. For every schema it asks the search helper for applicable
 * nodes and collects their model part ids. It then turns the applicability search set into an id
 * set limited to those parts and intersects that set with each requirement's search results.
 * Per-node pass or fail marks are grouped by requirement name, and success and failure counts
 * build up across schemas before the final counters are reported. Cancellation is checked before
 * each schema, before each requirement and after each report.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.DataClasses;
using System.Linq;

namespace Welletec.Pilot.BimServer.BimModelChecker;

public class BimModelCheckerImpl : IBimModelCheckerImpl
{
    private readonly IBimModelCheckSearchHelper _searchEngine;
    private readonly IBimModelCheckerContext _context;
    private readonly IBimModelSearchService _bimModelSearchService;

    public BimModelCheckerImpl(
        IBimModelCheckSearchHelper engine,
        IBimModelCheckerContext context,
        IBimModelSearchService bimModelSearchService)
    {
        _searchEngine = engine;
        _context = context;
        _bimModelSearchService = bimModelSearchService;
    }

    public void CheckInformationModel(IBimModelCheckerArguments arguments)
    {
        // Progress is measured in schemas, not nodes; checkedCount is incremented on every path
        // through the loop, including skipped schemas, so it reaches totalCount at the end.
        var totalCount = arguments.AnalyticSchemaChecks.Count;

        var successCount = 0;
        var failedCount = 0;
        var checkedCount = 0;

        foreach (var check in arguments.AnalyticSchemaChecks)
        {
            _context.ThrowIfCanceled();

            var applicabilitySelectionCount = 0;
            var successfulRequirementsCount = 0;
            var analyticSchemaCheckResult = new AnalyticSchemaCheckResult();

            var analyticSchemaId = check.Key;
            var applicabilities = check.Value.Applicabilities;

            var checkResults = new Dictionary<string, List<BimModelCheckResult>>();

            _context.ReportProgressAndThrowIfCanceled(
                totalCount, checkedCount, successCount, failedCount, 5);

            // Schemas with no applicability list or no requirements count as checked but add
            // nothing to successes, failures or results.
            if (applicabilities == null ||
                !check.Value.Requirements.Any())
            {
                checkedCount++;
                continue;
            }

            var checkResultForSchema = true;

            var applicabilityResult = _searchEngine.GetApplicabilityResult(
                 check.Value.Applicabilities.Select(x => x.Source).ToList(),
                 out var applicabilitySearchSet);

            if (applicabilityResult.Count == 0)
            {
                checkedCount++;
                continue;
            }

            // The distinct model parts that hold applicable nodes limit both the id lookup below
            // and each requirement search to those parts.
            var modelPartsOfApplicabilityResult = new HashSet<Guid>();
            foreach (var applicableNodeInfo in applicabilityResult)
                modelPartsOfApplicabilityResult.Add(applicableNodeInfo.NodeId.ModelPartId);

            var applicabilityIds = _bimModelSearchService.GetSearchResultFromRequests(
                 applicabilitySearchSet, modelPartsOfApplicabilityResult);

            foreach (var requirement in check.Value.Requirements)
            {
                _context.ThrowIfCanceled();
                var rule = _searchEngine.GetName(requirement.Source);
                var successes = _searchEngine.GetRequirementResult(
                    applicabilityIds,
                    requirement.Source,
                    modelPartsOfApplicabilityResult);

                // Because an empty applicability result was skipped above, this branch runs for
                // each requirement, and every requirement adds all applicable nodes to the
                // selection count, so the same node is counted once per requirement.
                if (applicabilityResult.Count > 0 || successes.Count > 0)
                {
                    checkResultForSchema = false;
                    UpdateResult(rule, applicabilityResult, successes, checkResults);
                    var selectionCount = applicabilityResult.Count;
                    var requirementSuccessCount = successes.Count;
                    applicabilitySelectionCount += selectionCount;
                    successfulRequirementsCount += requirementSuccessCount;
                }
            }

            checkedCount++;

            if (checkResultForSchema)
                continue;

            // Failures are selections minus successes, summed over requirements; for example, 10
            // applicable nodes and two requirements matched by 7 and 10 give 20 selections, 17
            // successes and 3 failures.
            successCount += successfulRequirementsCount;
            failedCount += applicabilitySelectionCount - successfulRequirementsCount;

            _context.ReportProgressAndThrowIfCanceled(
                totalCount,
                checkedCount,
                successCount,
                failedCount,
                -1);

            if (applicabilitySelectionCount > 0)
            {
                analyticSchemaCheckResult.SchemaId = analyticSchemaId;
                analyticSchemaCheckResult.SchemaFolderId = check.Value.FolderId;
                analyticSchemaCheckResult.CheckResults = checkResults;
                analyticSchemaCheckResult.AnalyticSchemaName = check.Value.Name;
                analyticSchemaCheckResult.Instruction = check.Value.Instruction;
                analyticSchemaCheckResult.ApplicabilitySelectionCount = applicabilitySelectionCount;
                analyticSchemaCheckResult.SuccessfulRequirementsCount = successfulRequirementsCount;
                _context.ReportResult(analyticSchemaCheckResult);
            }

            _context.ThrowIfCanceled();
        }

        _context.ReportCounters(successCount, failedCount);
        _context.ReportProgressAndThrowIfCanceled(
            totalCount, checkedCount, successCount, failedCount, 6);
    }

    /// <summary>
    /// Appends one entry per applicable node under the rule name, with 1 when the node is among the
    /// requirement's successes and 0 otherwise, and requirements sharing a name share one list; for
    /// example, selection {A, B, C} with successes {B} adds A:0, B:1, C:0.
    /// </summary>
    private void UpdateResult(
        string checkRule,
        List<NodeInfo> selection,
        HashSet<IfcNodeId> successes,
        Dictionary<string, List<BimModelCheckResult>> checkResults)
    {
        if (!checkResults.TryGetValue(checkRule, out var results))
        {
            results = new List<BimModelCheckResult>();
            checkResults[checkRule] = results;
        }

        foreach (var info in selection)
        {
            var result = successes.Contains(info.NodeId) ? 1 : 0;
            results.Add(new BimModelCheckResult(info.NodeId, info.Name, info.IfcType, result));
        }
    }

    public void Dispose()
    {
    }
}
