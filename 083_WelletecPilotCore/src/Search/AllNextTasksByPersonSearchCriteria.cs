/*
 * Builds a Lucene query for the non-version tasks tied to a person and keeps that result current.
 * Run matches tasks where the person appears in the initiator, executor (with boss-of expansion)
 * or copy-to field, limited by task state. AffectsResult decides whether a changed object should
 * cause the search to run again.
 */
using Welletec.Pilot.DataClasses;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    internal class AllNextTasksByPersonSearchCriteria : TaskSearchCriteriaBase
    {
        private readonly int _maxResults;
        private readonly Sort _sort;

        public AllNextTasksByPersonSearchCriteria(INPerson person, int maxResults, Sort sort) : base(person)
        {
            _maxResults = maxResults;
            _sort = sort;
        }

        public override ISearchResult Run(ISearchIndex searchIndex)
        {
            // This query has three SHOULD clauses and no MUST clause, so a task has to match at
            // least one of the person fields.
            var personQuery = new BooleanQuery();
            personQuery.AddPositions("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", _person, Occur.SHOULD, true);
            personQuery.AddPositionsAndBossOf("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", _person, Occur.SHOULD, true);
            personQuery.AddPositions("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", _person, Occur.SHOULD, false);

            var taskQuery = new BooleanQuery();
            taskQuery.Add(State.Created, Occur.MUST);
            var bytesRefMin = new BytesRef();
            // Shift 0 writes the full-precision prefix-coded value, whose byte order follows
            // numeric order, so the inclusive term range below covers every state value from
            // Active through Cancelled.
            NumericUtils.Int64ToPrefixCoded((long)State.Active, 0, bytesRefMin);
            var bytesRefMax = new BytesRef();
            NumericUtils.Int64ToPrefixCoded((long)State.Cancelled, 0, bytesRefMax);
            var stateRange = new TermRangeQuery("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", bytesRefMin, bytesRefMax, true, true);

            var query = new BooleanQuery();
            query.Add(personQuery, Occur.MUST);
            // Created is excluded by its own clause, whatever the position of its value relative
            // to the range.
            query.Add(taskQuery, Occur.MUST_NOT);
            query.Add("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", true, Occur.MUST_NOT);
            query.Add(stateRange, Occur.MUST);
            return searchIndex.Search(query, _sort, _maxResults);
        }

        public override bool AffectsResult(INChange change, ISearchIndex searchIndex)
        {
            if (change.IsTaskVersion())
                return false;
            // Refresh when the object belongs to the person's task set before or after the change.
            return IsInAllTasks(change.Old) || IsInAllTasks(change.New);
        }

        private bool IsInAllTasks(INObject obj)
        {
            return obj.IsTaskExecutorOrInitiatorOrAuditor(_person);
        }
    }
}
