/*
 * Finds the tasks a person receives as copies that are still open. The copy-to index result for
 * the person is intersected with the union of three state indexes: Assigned, InProgress and
 * OnValidation. The four criteria are built once in the constructor and reused by both Run and
 * AffectsResult.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal class CopedTasksByPersonSearchCriteria : ISearchCriteria
    {
        private readonly ISearchCriteria _copyto;
        private readonly ISearchCriteria _assigned;
        private readonly ISearchCriteria _inProgress;
        private readonly ISearchCriteria _onValidation;
        private readonly ISearchCriteria[] _searchCriterias;

        public CopedTasksByPersonSearchCriteria(DPerson person)
        {
            _copyto = new TasksByCopyToSearchCriteria(person);
            _assigned = new TasksByStatusSearchCriteria(State.Assigned);
            _inProgress = new TasksByStatusSearchCriteria(State.InProgress);
            _onValidation = new TasksByStatusSearchCriteria(State.OnValidation);
            // Holds the same four criteria in one array so AffectsResult can check them together.
            _searchCriterias = new [] { _copyto, _assigned, _inProgress, _onValidation };
        }

        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            var result = new HashSet<Guid>();

            var copyTo = new HashSet<Guid>(_copyto.Run(indexStorage));

            var statuses = new HashSet<Guid>(_assigned.Run(indexStorage));
            statuses.UnionWith(_inProgress.Run(indexStorage));
            statuses.UnionWith(_onValidation.Run(indexStorage));

            // For example, copy-to ids {1,2,3} against state ids {2,5,3} leave {2,3}.
            copyTo.IntersectWith(statuses);
            result.UnionWith(copyTo);

            return result;
        }

        public bool AffectsResult(DChange change)
        {
            // A change counts if it could alter any of the four underlying index results.
            return _searchCriterias.Any(c => c.AffectsResult(change));
        }
    }
}
