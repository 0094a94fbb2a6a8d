/*
 * Gives plugins a search service backed by the projections repository. It hands out query
 * builders, turns task and document-explorer search expressions into builders, and starts
 * observable searches over a builder. Expression parsing and object query runners come from the
 * search expression context service, while object, task and empty builders come from
 * PluginQueryBuilder factories. Every search it starts is added to one shared disposable
 * collection, and disposing the service disposes that collection. The search methods cast the
 * builder to PluginQueryBuilder, so passing any other IQueryBuilder implementation throws an
 * InvalidCastException.
 */
using System;
using System.ComponentModel;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.ClientHost.Search;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginSearchService : ISearchService
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ISearchExpressionContextService _searchExpressionContextService;
        /// <summary>
        /// Collects every ObservableSearch started by the four search methods. Dispose hands
        /// disposal to this collection.
        /// </summary>
        private readonly DisposableObjects _disposable = new DisposableObjects();

        public PluginSearchService(IProjectionsRepository repository, IContextThreadDispatcher dispatcher,
            ISearchExpressionContextService searchExpressionContextService)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _searchExpressionContextService = searchExpressionContextService;
        }

        public ISmartFolderQueryBuilder GetSmartFolderQueryBuilder()
        {
            return new SmartFolderQueryBuilder();
        }

        public IQueryBuilder GetObjectQueryBuilder()
        {
            return PluginQueryBuilder.CreateObjectQueryBuilder(_repository);
        }

        public IAnnotationQueryBuilder GetAnnotationQueryBuilder()
        {
            return new AnnotationQueryBuilder();
        }

        [Obsolete]
        public IQueryBuilder GetTaskQueryBuilder()
        {
            return PluginQueryBuilder.CreateTaskQueryBuilder(_repository);
        }

        public IQueryBuilder GetEmptyQueryBuilder()
        {
            return PluginQueryBuilder.CreateEmptyQueryBuilder();
        }

        public IObjectQueryRunner GetObjectQueryRunner(IQueryBuilder query)
        {
            return _searchExpressionContextService.GetObjectQueryRunner(query);
        }

        public IQueryBuilder GetQueryBuilderFromTaskSearchExpression(string expression, bool invariantCulture, bool nonPersonalFilter)
        {
            // The context service parses the expression. Only its plain search string and its type
            // filter are carried into the new builder.
            var searchRequest = _searchExpressionContextService.FromNextTaskSearchExpression(expression, invariantCulture, nonPersonalFilter);
            var queryBuilder = GetEmptyQueryBuilder();
            queryBuilder.AppendPlainQuery(searchRequest.SearchString);

            queryBuilder.WithTypeFilter(searchRequest.TypeFilter);

            return queryBuilder;
        }

        public IQueryBuilder GetQueryBuilderFromDocumentExplorerSearchExpression(string expression, bool invariantCulture)
        {
            // Unlike the task variant, this method also copies the context search strings and any
            // sort criteria into the builder.
            var searchRequest = _searchExpressionContextService.FromDocumentExplorerSearchExpression(expression, invariantCulture);
            var queryBuilder = PluginQueryBuilder.CreateEmptyQueryBuilder();
            queryBuilder.AppendPlainQuery(searchRequest.SearchString);

            queryBuilder.WithTypeFilter(searchRequest.TypeFilter);

            queryBuilder.ContextSearchStrings = searchRequest.ContextSearchStrings;

            // A null SortCriteria adds no sorting. Otherwise each criterion is passed to SortBy in
            // list order.
            if (searchRequest.SortCriteria != null)
                foreach (SortCriterion sortCriterion in searchRequest.SortCriteria)
                {
                    // Each criterion becomes a server sort definition. Its comparer type is cast
                    // by numeric value to FieldComparerType, and its Ascending flag picks the
                    // direction, so false gives Descending.
                    var serverSortCriterion = SortCriteriaConverter.ToSortDefinition(sortCriterion);
                    queryBuilder.SortBy(new NamedField(serverSortCriterion.FieldName, (FieldComparerType)serverSortCriterion.ComparerType),
                        serverSortCriterion.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
                }

            return queryBuilder;
        }

        public IObservable<ISearchResult> Search(IQueryBuilder builder)
        {
            // The second argument is false here and true in RunRefreshableSearch, and both pass
            // the service's dispatcher. The search is registered with _disposable, and what Add
            // returns is given to the caller.
            return _disposable.Add(new ObservableSearch(_repository, false, (PluginQueryBuilder)builder, _dispatcher));
        }

        public IObservable<ISearchResult> RunRefreshableSearch(IQueryBuilder builder)
        {
            return _disposable.Add(new ObservableSearch(_repository, true, (PluginQueryBuilder)builder, _dispatcher));
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        #region Implementation of ISearchService

        /// <summary>
        /// Same as Search and RunRefreshableSearch, except that null is passed in place of the
        /// dispatcher.
        /// </summary>
        public IObservable<ISearchResult> Search2(IQueryBuilder builder)
        {
            return _disposable.Add(new ObservableSearch(_repository, false, (PluginQueryBuilder)builder, null));
        }

        public IObservable<ISearchResult> RunRefreshableSearch2(IQueryBuilder builder)
        {
            return _disposable.Add(new ObservableSearch(_repository, true, (PluginQueryBuilder)builder, null));
        }

        #endregion

        /// <summary>
        /// Minimal INamedField that carries the field name and comparer type SortBy needs for one
        /// converted sort criterion.
        /// </summary>
        private class NamedField : INamedField
        {
            public NamedField(string fieldName, FieldComparerType comparerType)
            {
                FieldName = fieldName;
                ComparerType = comparerType;
            }

            public string FieldName { get; }

            public FieldComparerType ComparerType { get; }
        }
    }
}
