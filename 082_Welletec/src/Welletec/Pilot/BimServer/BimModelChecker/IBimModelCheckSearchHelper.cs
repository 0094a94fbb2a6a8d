/*
 * Declares the search operations the checker needs: finding applicable nodes along with the search
 * set used, scoring a requirement against applicable ids within given model parts, and reading a
 * requirement's name.
 */
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.BimModelChecker;

public interface IBimModelCheckSearchHelper
{
    List<NodeInfo> GetApplicabilityResult(
        List<INObject> searchSets, out SearchSetStateEx applicabilitySearchSet);

    HashSet<IfcNodeId> GetRequirementResult(
        IReadOnlySet<IfcNodeId> applicabilityResult,
        INObject requirement,
        IReadOnlyCollection<Guid> modelPartIdsToSearchIn);

    string GetName(INObject source);
}
