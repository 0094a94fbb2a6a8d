/*
 * Decides whether a single DChange to a task could alter a search result, by reading the changed
 * objects' attributes through fixed string keys. One criterion matches changes whose changed
 * object has a given State; the other reacts to creations, deletions and deadline edits.
 */
using System;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal class TasksByStatusSearchCriteria : ISearchCriteria
    {
        /// <summary>
        /// The state each changed object's state attribute is compared against, cast to long.
        /// </summary>
        private readonly State _state;

        public TasksByStatusSearchCriteria(State state)
        {
            _state = state;
        }

        public ISearchResult Run(ISearchIndex searchIndex)
        {
            throw new NotSupportedException();
        }

        public bool AffectsResult(DChange change)
        {
            var taskObject = change.GetChanged();
            // A change with no changed object never affects the result.
            if (taskObject == null)
            {
                return false;
            }

            DValue value;
            // A missing state attribute, or an IntValue other than the state, yields false.
            if (taskObject.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out value))
            {
                if (value.IntValue == (long)_state)
                {
                    return true;
                }
            }
            return false;
        }
    }

    internal class TasksByDateSearchCriteria : ISearchCriteria
    {
        public ISearchResult Run(ISearchIndex searchIndex)
        {
            throw new NotSupportedException();
        }

        public bool AffectsResult(DChange change)
        {
            // Only Old set means deleted and only New set means created; either affects the result
            // whatever the attributes hold.
            if (change.Old != null && change.New == null)
            {
                return true; // deleted
            }
            if (change.Old == null && change.New != null)
            {
                return true; // created
            }
            DValue value;
            if (change.Old != null && change.New != null && 
                change.New.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out value))
            {
                if (value.DateValue != null)
                {
                    DValue oldValue;
                    if (change.Old.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out oldValue))
                    {
                        if (oldValue.DateValue != null)
                        {
                            // True only when both sides have a non-null deadline and they differ,
                            // so a deadline added to or removed from an existing task returns
                            // false.
                            if (value.DateValue != oldValue.DateValue)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
