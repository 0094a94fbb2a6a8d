/*
 * Runs the searches the checker needs. Applicability searches cover the whole model, and their
 * hits are mapped to node info from an index read once at construction. Each requirement is scored
 * by intersecting its hits with the applicable ids.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.DataClasses;
using System.Linq;

namespace Welletec.Pilot.BimServer.BimModelChecker;

public class BimModelCheckerSearchHelper: IBimModelCheckSearchHelper
{
    private readonly Dictionary<Guid, NodeInfoCollection> _nodeInfo;
    private readonly IBimModelSearchService _bimModelSearchService;

    /// <summary>
    /// This value is the key under which the checker groups requirement results.
    /// </summary>
    public string GetName(INObject source) => source.Attributes["name"].ToString();

    public HashSet<IfcNodeId> GetRequirementResult(
        IReadOnlySet<IfcNodeId> applicabilityResult,
        INObject requirement,
        IReadOnlyCollection<Guid> modelPartIdsToSearchIn)
    {
        // The requirement search is limited to the given model parts, and the intersection keeps
        // only applicable ids, so applicable {1,2,3} and hits {2,3,9} give {2,3}.
        var requirementSearchSet = _bimModelSearchService.ReadSearchFromObject(requirement);

        var apropriateRequirementResult =
            _bimModelSearchService.GetSearchResultFromRequests(requirementSearchSet, modelPartIdsToSearchIn);

        // Common elements - which is subslet of applicabilityResult
        var successResult = new HashSet<IfcNodeId>(applicabilityResult);
        successResult.IntersectWith(apropriateRequirementResult);
        return successResult;
    }

    public BimModelCheckerSearchHelper(
        INodeInfoIndexReader infoReader,
        IBimModelSearchService bimModelSearchService)
    {
        _bimModelSearchService = bimModelSearchService;
        _nodeInfo = infoReader.GetInfo();
    }

    public List<NodeInfo> GetApplicabilityResult(
        List<INObject> searchSets, out SearchSetStateEx applicabilitySearchSet)
    {
        applicabilitySearchSet = _bimModelSearchService.BuildSearchSet(searchSets);

        // The search runs with no model part filter, and a hit whose model part is missing from
        // the index makes the outer dictionary lookup throw.
        var applicabilityResult = new List<NodeInfo>(
            _bimModelSearchService.GetSearchResultFromRequests(applicabilitySearchSet, null)
                .Select(ifcNodeId => _nodeInfo[ifcNodeId.ModelPartId][ifcNodeId.NodeId].WithNodeId(ifcNodeId)));
        return applicabilityResult;
    }
}
