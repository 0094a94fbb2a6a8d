/*
 * Exports the search service to MEF as a by-reference object and forwards query-builder creation,
 * query runners and searches to the wrapped service. Search and RunRefreshableSearch wrap the
 * inner observable in a CrossDomainObservable, while Search2 and RunRefreshableSearch2 return the
 * inner observable as received. Disposal passes to the wrapped service.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(ISearchService))]
  public class SearchService : MarshalByRefObject, ISearchService, IDisposable
  {
    private readonly ISearchService _searchService;
    public SearchService(ISearchService searchService)
    {
      // A null service is rejected here, so later forwarding calls never see a null field.
      if (searchService == null)
        throw new ArgumentNullException(nameof(searchService));
      _searchService = searchService;
    }

    /// <summary>
    /// Requires the wrapped service to implement IDisposable; otherwise the cast throws
    /// InvalidCastException when Dispose is called.
    /// </summary>
    public void Dispose()
    {
      ((IDisposable)_searchService).Dispose();
    }

    public ISmartFolderQueryBuilder GetSmartFolderQueryBuilder()
    {
      return _searchService.GetSmartFolderQueryBuilder();
    }

    public IQueryBuilder GetObjectQueryBuilder()
    {
      return _searchService.GetObjectQueryBuilder();
    }

    public IAnnotationQueryBuilder GetAnnotationQueryBuilder()
    {
      return _searchService.GetAnnotationQueryBuilder();
    }

    /// <summary>
    /// The Obsolete attribute makes the compiler warn any code that calls this wrapper method
    /// directly.
    /// </summary>
    [Obsolete]
    public IQueryBuilder GetTaskQueryBuilder()
    {
      return _searchService.GetTaskQueryBuilder();
    }

    public IQueryBuilder GetEmptyQueryBuilder()
    {
      return _searchService.GetEmptyQueryBuilder();
    }

    public IQueryBuilder GetQueryBuilderFromTaskSearchExpression(string expression, bool invariantCulture, bool nonPersonalFilter)
    {
      return _searchService.GetQueryBuilderFromTaskSearchExpression(expression, invariantCulture, nonPersonalFilter);
    }

    public IQueryBuilder GetQueryBuilderFromDocumentExplorerSearchExpression(string expression, bool invariantCulture)
    {
      return _searchService.GetQueryBuilderFromDocumentExplorerSearchExpression(expression, invariantCulture);
    }

    public IObjectQueryRunner GetObjectQueryRunner(IQueryBuilder query)
    {
      return _searchService.GetObjectQueryRunner(query);
    }

    public IObservable<ISearchResult> Search(IQueryBuilder query)
    {
      // A new CrossDomainObservable is created on each call around the inner search result.
      return new CrossDomainObservable<ISearchResult>(_searchService.Search(query));
    }

    public IObservable<ISearchResult> RunRefreshableSearch(IQueryBuilder query)
    {
      return new CrossDomainObservable<ISearchResult>(_searchService.RunRefreshableSearch(query));
    }

    public IObservable<ISearchResult> Search2(IQueryBuilder query)
    {
      return _searchService.Search2(query);
    }

    public IObservable<ISearchResult> RunRefreshableSearch2(IQueryBuilder query)
    {
      return _searchService.RunRefreshableSearch2(query);
    }
  }
}
