/*
 * Keeps live searches by definition id and reruns them when changes or people's data affect them.
 * A search's criteria object is only touched while locked on its LiveSearch, so the affect check
 * and a run never overlap for one search. Channel delivery happens outside that lock. Dead
 * channels are dropped lazily, while changes are being checked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// The live searches of a database on its object index: each runs when added and again when a
    /// change or a person's data affects its result; the result goes to the search's channel.
    /// </summary>
    public class SearchesHost : ISearchesHost
    {
        private readonly IObjectSearchIndex _searchIndex;
        private readonly IInheritableAccessLookup _accessLookup;
        private readonly ConcurrentDictionary<Guid, LiveSearch> _searches = new ConcurrentDictionary<Guid, LiveSearch>();

        public SearchesHost(IObjectSearchIndex searchIndex, IInheritableAccessLookup accessLookup)
        {
            _searchIndex = searchIndex ?? throw new ArgumentNullException(nameof(searchIndex));
            _accessLookup = accessLookup;
        }

        public void AddSearch(DSearchDefinition searchDefinition, INPerson person, ISearchResponseChannel responseChannel,
            Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions, Func<IReadOnlyDictionary<string, INUserState>> getUserStates)
        {
            var request = searchDefinition.Request;
            // Passes the two delegates on unevaluated; nothing here calls them.
            var sortFactory = new ComplexFieldsSortFactory(request.SortDefinitions, getPeopleByPositions, getUserStates);
            var search = new LiveSearch(searchDefinition.Id, new CustomRefreshableSearchCriteria(request, person, sortFactory, _accessLookup), responseChannel);
            // An existing search with the same id is replaced, and the new one runs at once so its
            // channel gets a first result.
            _searches[searchDefinition.Id] = search;
            Run(search);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            _searches.TryRemove(searchDefinitionId, out _);
        }

        public void OnChange(IReadOnlyList<INChange> changes)
        {
            // A search reruns at most once per batch, however many changes in it affect the
            // search, since Any stops at the first match.
            RunAffected(s => changes.Any(c => s.Criteria.AffectsResult(c, _searchIndex)));
        }

        public void OnPeopleChanged(IReadOnlyList<INPerson> people)
        {
            RunAffected(s => people.Any(p => s.Criteria.AffectsResult(p)));
        }

        public void Dispose()
        {
            // Only empties the registry; no channel is sent anything.
            _searches.Clear();
        }

        private void RunAffected(Func<LiveSearch, bool> affects)
        {
            // ConcurrentDictionary allows removing entries while its values are enumerated, so the
            // pruning below does not break the loop.
            foreach (var search in _searches.Values)
            {
                if (search.Channel.IsDead)
                {
                    _searches.TryRemove(search.Id, out _);
                    continue;
                }
                bool affected;
                lock (search)
                    affected = affects(search);
                if (affected)
                    Run(search);
            }
        }

        private void Run(LiveSearch search)
        {
            ISearchResult result;
            lock (search)
                result = search.Criteria.Run(_searchIndex);
            // Found is materialised from the result before sending, while TotalResults is taken
            // from TotalHits rather than counted.
            search.Channel.UpdateSearchResult(new DSearchResult
            {
                SearchDefinitionId = search.Id,
                Found = result.ToList(),
                TotalResults = result.TotalHits
            });
        }

        private sealed class LiveSearch
        {
            public LiveSearch(Guid id, ISearchCriteria criteria, ISearchResponseChannel channel)
            {
                Id = id;
                Criteria = criteria;
                Channel = channel;
            }

            public Guid Id { get; }
            public ISearchCriteria Criteria { get; }
            public ISearchResponseChannel Channel { get; }
        }
    }
}
