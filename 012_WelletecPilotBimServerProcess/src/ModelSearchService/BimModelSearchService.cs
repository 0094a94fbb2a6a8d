/*
 * Runs a search request through an ISearchSetExecutor with no result cap and turns
 * reference-resolution failures into InvalidOperationException with a readable message. Building a
 * search set from objects, or reading one from a single object, is passed straight to the static
 * SearchSetStateProvider.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.DataClasses;
using log4net;

internal class BimModelSearchService : IBimModelSearchService
{
    private readonly ISearchSetExecutor _searchSetExecutor;
    private readonly ILog _logger;
    public BimModelSearchService(ISearchSetExecutor searchSetExecutor, ILog logger)
    {
        _searchSetExecutor = searchSetExecutor;
        _logger = logger;
    }

    /// <summary>
    /// A null modelPartIdsToSearchIn is forwarded as is to the executor. Only
    /// ResolveReferencesException is translated here, and any other exception from the executor
    /// reaches the caller unchanged.
    /// </summary>
    public HashSet<IfcNodeId> GetSearchResultFromRequests(SearchSetStateEx searchRequest, IReadOnlyCollection<Guid>? modelPartIdsToSearchIn = null)
    {
        try
        {
            return _searchSetExecutor.GetSearchRequestResult(searchRequest, modelPartIdsToSearchIn, int.MaxValue);
        }
        catch (ResolveReferencesException ex)
        {
            throw new InvalidOperationException(GetResolveReferencesErrorMessage(ex));
        }
    }

    public SearchSetStateEx BuildSearchSet(List<INObject> sources)
    {
        return SearchSetStateProvider.BuildSearchSet(sources);
    }

    public SearchSetStateEx ReadSearchFromObject(INObject source)
    {
        return SearchSetStateProvider.ReadSearchFromObject(source);
    }

    /// <summary>
    /// Each known error type maps to its own message text. For SearchSetInvalid, a null
    /// FaultyReference means the root search set itself is invalid. An unknown type throws from
    /// inside the catch block, so the caller still gets an InvalidOperationException, but with the
    /// "Unknown ResolveReferencesError" message.
    /// </summary>
    private static string GetResolveReferencesErrorMessage(ResolveReferencesException ex)
    {
        switch (ex.Type)
        {
            case ResolveReferencesErrorType.CyclicalReference:
                return $"Has cyclical references. While traversing references the {ex.FaultyReference} reference was encountered more than 1 time.";
            case ResolveReferencesErrorType.SearchSetNotFound:
                return $"The referenced search set {ex.FaultyReference} is not found";
            case ResolveReferencesErrorType.SearchSetInvalid:
                if (ex.FaultyReference == null)
                {
                    return "The root search set is in invalid state";
                }
                return $"Search set {ex.FaultyReference} is in invalid state";
            default:
                throw new InvalidOperationException("Unknown ResolveReferencesError");
        }
    }
}
