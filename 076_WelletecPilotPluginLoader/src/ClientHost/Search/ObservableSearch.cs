/*
 * Exposes repository searches to plugins as an IObservable of search results. Each Subscribe call
 * creates an Unsubscriber, which builds a search definition from the query builder, registers
 * itself with the repository as the listener, and forwards each result batch to its observer
 * through OnNext. Each subscription is kept in a DisposableObjects collection, and that collection
 * is disposed along with the search. The dispatcher, which may be null, is handed to every
 * listener and exposed through IDispatchingListener.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.PluginLoader.ClientHost.Search
{
    public class ObservableSearch : NotifyingDisposable, IObservable<ISearchResult>
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly bool _isRefreshable;
        private readonly PluginQueryBuilder _queryBuilder;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableSearch(IProjectionsRepository repository, bool isRefreshable, PluginQueryBuilder queryBuilder, IContextThreadDispatcher dispatcher = null)
        {
            _dispatcher = dispatcher;
            _repository = repository;
            _isRefreshable = isRefreshable;
            _queryBuilder = queryBuilder;
        }

        public IDisposable Subscribe(IObserver<ISearchResult> observer)
        {
            // A separate repository search is registered for every subscriber, so two observers
            // mean two searches built from the same builder.
            return _subscribers.Add(new Unsubscriber(observer, _repository, _queryBuilder, _isRefreshable, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        /// <summary>
        /// Per-observer search registration that is both the repository listener and the handle
        /// returned to the subscriber.
        /// </summary>
        private class Unsubscriber : NotifyingDisposable, ISearchListener, IDispatchingListener
        {
            private readonly IObserver<ISearchResult> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;
            private readonly bool _isRefreshable;
            /// <summary>
            /// Set by Dispose and read in UpdateSearchResult; it is volatile so the read sees the
            /// latest write across threads.
            /// </summary>
            private volatile bool _isDisposed;
            private readonly Guid _searchDefinitionId;

            public Unsubscriber(IObserver<ISearchResult> observer, IProjectionsRepository repository, PluginQueryBuilder queryBuilder, bool isRefreshable, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;
                _isRefreshable = isRefreshable;
                // With no builder, nothing is registered and the definition id keeps its default
                // value.
                if (queryBuilder == null)
                    return;
                // A context object set through InContext becomes a required term here, when
                // subscribing, rather than when the builder is filled.
                if (queryBuilder.ContextObjectId != Guid.Empty)
                {
                    queryBuilder.Must(ObjectFields.Context.Be(queryBuilder.ContextObjectId));
                }
                // A fresh id for each subscription lets Dispose remove exactly this search.
                _searchDefinitionId = Guid.NewGuid();
                var luceneQuery = queryBuilder.Build();
                // A MaxPageResults of 0, which is the builder's value when MaxResults was never
                // called, becomes 250; e.g. MaxResults(50) gives 50.
                var searchDefinition = new DSearchDefinition
                {
                    Id = _searchDefinitionId,
                    Request =
                    {
                        SearchKind = isRefreshable ? SearchKind.CustomRefreshable : SearchKind.Custom,
                        SearchString = luceneQuery.Item1,
                        TypeFilter = luceneQuery.Item2,
                        MaxResults = queryBuilder.MaxPageResults == 0 ? 250 : queryBuilder.MaxPageResults
                    }
                };
                if (queryBuilder.ContextSearchStrings != null)
                {
                    searchDefinition.Request.ContextSearchStrings.AddRange(queryBuilder.ContextSearchStrings);
                }
                // Each sort key keeps its order; its direction becomes a bool, and the field's
                // comparer type is cast to ComparerType by its numeric value.
                foreach (var sortDefinition in queryBuilder.SortDefinitions)
                {
                    searchDefinition.Request.SortDefinitions.Add(new DSortDefinition
                    {
                        FieldName = sortDefinition.SortField.FieldName,
                        Ascending = sortDefinition.SortDirection == System.ComponentModel.ListSortDirection.Ascending,
                        ComparerType = (ComparerType)sortDefinition.SortField.ComparerType
                    });
                }
                // Registration comes last, once the definition is complete, with this instance as
                // the listener.
                repository.AddSearch(searchDefinition, this);
            }

            /// <summary>
            /// Returns the dispatcher given at construction, which is null when none was passed.
            /// </summary>
            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void UpdateSearchResult(
                Guid searchDefinitionId,
                IEnumerable<Guid> found,
                long totalResults,
                SearchResultKind searchResultsKind)
            {
                // Results that arrive after Dispose are dropped, so the observer gets no OnNext
                // after unsubscribing.
                if (_isDisposed)
                {
                    return;
                }
                _observer.OnNext(Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects.Create(found, totalResults, searchResultsKind));
            }

            public override void Dispose()
            {
                base.Dispose();
                // Only refreshable searches are removed from the repository; a plain search stays
                // registered and is silenced only by the flag.
                if (_isRefreshable)
                {
                    _repository.RemoveSearch(_searchDefinitionId);
                }
                _isDisposed = true;
            }
        }
    }
}
