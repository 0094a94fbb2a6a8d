/*
 * Creates query builders of several kinds, including builders parsed from task or explorer search
 * expression strings. The methods below then run those builders. Search and RunRefreshableSearch
 * return observables, so results arrive as a stream of ISearchResult values rather than as one
 * return value. The numbered 2 variants share the same signatures. GetObjectQueryRunner wraps a
 * built query so it can be run separately.
 */
using System;
using Welletec.Pilot.SDK.Search;

namespace Welletec.Pilot.SDK
{
    public interface ISearchService
    {
        ISmartFolderQueryBuilder GetSmartFolderQueryBuilder();
        IQueryBuilder GetObjectQueryBuilder();
        IAnnotationQueryBuilder GetAnnotationQueryBuilder();
        IQueryBuilder GetTaskQueryBuilder();
        IQueryBuilder GetEmptyQueryBuilder();
        IQueryBuilder GetQueryBuilderFromTaskSearchExpression(string expression, bool invariantCulture, bool nonPersonalFilter);
        IQueryBuilder GetQueryBuilderFromDocumentExplorerSearchExpression(string expression, bool invariantCulture);
        IObjectQueryRunner GetObjectQueryRunner(IQueryBuilder query);
        IObservable<ISearchResult> Search(IQueryBuilder query);
        IObservable<ISearchResult> RunRefreshableSearch(IQueryBuilder query);
        IObservable<ISearchResult> Search2(IQueryBuilder query);
        IObservable<ISearchResult> RunRefreshableSearch2(IQueryBuilder query);
    }
}
