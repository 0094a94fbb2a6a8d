/*
 * Finds a person's overdue tasks that are not versions and whose deadline is at or before the
 * current UTC second. A task qualifies if the person initiated it and it is Active, Accepted or
 * Completed. It also qualifies if the person is its executor, with boss-of expansion, and it is
 * Active or Accepted. AffectsResult repeats this test in memory so that a change triggers a rerun
 * only when the object is overdue for the person before or after it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    internal class OutdatedTasksByPersonSearchCriteria : TaskSearchCriteriaBase
    {
        private readonly int _maxResults;
        private readonly Sort _sort;

        public OutdatedTasksByPersonSearchCriteria(INPerson person, int maxResults, Sort sort) : base(person)
        {
            _maxResults = maxResults;
            _sort = sort;
        }

        public override ISearchResult Run(ISearchIndex searchIndex)
        {
            // These are SHOULD-only clauses, so any one of the listed states is enough to match.
            var taskStateQuery = new BooleanQuery();
            taskStateQuery.Add(State.Active, Occur.SHOULD);
            taskStateQuery.Add(State.Accepted, Occur.SHOULD);
            taskStateQuery.Add(State.Completed, Occur.SHOULD);

            var tasksByMeQuery = new BooleanQuery();
            tasksByMeQuery.AddPositions("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", _person, Occur.MUST, true);
            tasksByMeQuery.Add(taskStateQuery, Occur.MUST);

            var tasksToMeQuery = new BooleanQuery();
            tasksToMeQuery.Add(State.Active, Occur.SHOULD);
            tasksToMeQuery.Add(State.Accepted, Occur.SHOULD);

            var taskExecutorQuery = new BooleanQuery();
            taskExecutorQuery.AddPositionsAndBossOf("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", _person, Occur.MUST, true);
            taskExecutorQuery.Add(tasksToMeQuery, Occur.MUST);

            // DateTools strings at SECOND resolution are fixed-width digit strings that sort in
            // time order, so an inclusive term range from DateTime.MinValue to now matches
            // deadlines up to the current second.
            var minDate = new BytesRef(DateTools.DateToString(DateTime.MinValue, DateTools.Resolution.SECOND));
            // The current time is read on each Run, so a task whose deadline passes between runs
            // appears only on a later Run.
            var maxDate = new BytesRef(DateTools.DateToString(DateTime.UtcNow, DateTools.Resolution.SECOND));
            var dateRangeQuery = new TermRangeQuery("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", minDate, maxDate, true, true);
            // With only SHOULD clauses and a MUST_NOT, at least one of the two branches must
            // match.
            var taskMeQuery = new BooleanQuery();
            taskMeQuery.Add(tasksByMeQuery, Occur.SHOULD);
            taskMeQuery.Add(taskExecutorQuery, Occur.SHOULD);
            taskMeQuery.Add("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", true, Occur.MUST_NOT);

            var taskQuery = new BooleanQuery();
            taskQuery.Add(taskMeQuery, Occur.MUST);
            taskQuery.Add(dateRangeQuery, Occur.MUST);

            return searchIndex.Search(taskQuery, _sort, _maxResults);
        }

        public override bool AffectsResult(INChange change, ISearchIndex searchIndex)
        {
            if (change.IsTaskVersion())
                return false;
            // Refresh when the object counts as overdue for the person before or after the
            // change; the state set below must stay in step with the states the initiator branch
            // of the query accepts.
            return IsOutdated(change.Old) || IsOutdated(change.New);
        }

        private bool IsOutdated(INObject obj)
        {
            return obj.IsTaskExecutorOrInitiator(_person) && obj.IsStateOneOf(States) && obj.IsOutdated();
        }

        private static readonly HashSet<State> States = new HashSet<State>
        {
            State.Active,
            State.Accepted,
            State.Completed
        };
    }
}
