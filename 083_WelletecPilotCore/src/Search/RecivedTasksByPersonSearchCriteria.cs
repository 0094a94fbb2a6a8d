/*
 * Finds tasks received by a person that are still open. The executor index result for the person
 * is intersected with the union of the Assigned and InProgress state indexes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal class RecivedTasksByPersonSearchCriteria : ISearchCriteria
    {
        private readonly ISearchCriteria _executor;
        private readonly ISearchCriteria[] _intersect;
        private readonly ISearchCriteria[] _searchCriterias;

        public RecivedTasksByPersonSearchCriteria(DPerson person)
        {
            _executor = new TasksByExecutorSearchCriteria(person);
            _intersect = new ISearchCriteria[]{new TasksByStatusSearchCriteria(State.Assigned),
                                               new TasksByStatusSearchCriteria(State.InProgress)};

            // Merges the state criteria and the executor criterion into one array so AffectsResult
            // can consult every criterion that Run uses.
            _searchCriterias = _intersect.Union(new[] { _executor }).ToArray();
        }

        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            var result = new HashSet<Guid>(_executor.Run(indexStorage));

            var intersected = new HashSet<Guid>();
            foreach (var item in _intersect)
            {
                intersected.UnionWith(item.Run(indexStorage));
            }
            // For example, executor ids {1,2,4} against state ids {2,3,4} give {2,4}; an empty
            // executor set yields an empty result.
            result.IntersectWith(intersected);
            return result;
        }

        public bool AffectsResult(DChange change)
        {
            return _searchCriterias.Any(c => c.AffectsResult(change));
        }
    }
}
