/*
 * Finds tasks copied to a person that are assigned, in progress or on validation, leaving out
 * tasks flagged as versions, by building a Lucene boolean query on each run. The constructor fixes
 * the sort and result limit, and keeps a list of sub-criteria that only AffectsResult uses to
 * decide whether a change can alter the result.
 */
using System.Linq;
using Welletec.Pilot.Core.WorkFlow;
using Lucene.Net.Search;
using Query = Lucene.Net.Search.Query;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal class CopiedTasksByPersonSearchCriteria : ISearchCriteria
    {
        /// <summary>
        /// Holds the copy-to criterion plus one criterion per state. Run does not read this array;
        /// only AffectsResult does.
        /// </summary>
        private readonly ISearchCriteria[] _searchCriterias;
        private readonly DPerson _person;
        private readonly int _maxResults;
        private readonly Sort _sort;

        public CopiedTasksByPersonSearchCriteria(DPerson person, int maxResults, string sortFieldName, bool ascending)
        {
            ISearchCriteria searchCopiedCriteria = new TasksByCopyToSearchCriteria(person);

            ISearchCriteria assignedState = new TasksByStatusSearchCriteria(State.Assigned);
            ISearchCriteria inProgressState = new TasksByStatusSearchCriteria(State.InProgress);
            ISearchCriteria onValidationState = new TasksByStatusSearchCriteria(State.OnValidation);

            _searchCriterias = new[]
                {
                    searchCopiedCriteria,
                    assignedState,
                    inProgressState,
                    onValidationState
                };
            _person = person;
            _maxResults = maxResults;

            // A Sort with no fields is the default. It is replaced only when a field name is
            // given, and the reverse flag is the inverse of ascending, so ascending true gives
            // reverse false.
            _sort = new Sort();
            if (!string.IsNullOrEmpty(sortFieldName))
            {
                _sort = new Sort(new SortField(sortFieldName, SortField.STRING, !ascending));
            }
        }

        public ISearchResult Run(IIndexStorage indexStorage)
        {
            // Each state is SHOULD, so a task in any one of the three states satisfies this
            // clause.
            var boolQuery = new BooleanQuery();
            boolQuery.Add(State.Assigned, Occur.SHOULD);
            boolQuery.Add(State.InProgress, Occur.SHOULD);
            boolQuery.Add(State.OnValidation, Occur.SHOULD);

            var copiedTasks = new BooleanQuery();

            // Adds one SHOULD term per position the person holds, so a task copied to any of those
            // positions matches.
            foreach (var position in this._person.Positions)
            {
                copiedTasks.Add("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", position.Position.ToString(), Occur.SHOULD);
            }

            // Both inner groups are MUST, so a task must match a state and a copied position.
            var query = new BooleanQuery();

            query.Add(boolQuery, Occur.MUST);
            query.Add(copiedTasks, Occur.MUST);
            query.Add("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", true, Occur.MUST_NOT);

            return indexStorage.Search(query, _sort, this._maxResults);
        }

        public bool AffectsResult(DChange change)
        {
            // Returns true if the change matters to the copy-to criterion or to any of the three
            // state criteria.
            return _searchCriterias.Any(c => c.AffectsResult(change));
        }
    }
}
