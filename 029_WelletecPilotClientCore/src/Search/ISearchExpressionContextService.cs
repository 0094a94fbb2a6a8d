/*
 * Turns text search expressions from the task and document explorer contexts into SearchRequest
 * objects, and wraps a query builder in an object query runner. Only the task variant takes the
 * non-personal filter flag.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search;

namespace Welletec.Pilot.ClientCore.Search
{
    public interface ISearchExpressionContextService
    {
        SearchRequest FromNextTaskSearchExpression(string expression, bool invariantCulture, bool nonPersonalFilter);
        SearchRequest FromDocumentExplorerSearchExpression(string expression, bool invariantCulture);

        IObjectQueryRunner GetObjectQueryRunner(IQueryBuilder queryBuilder);
    }
}
