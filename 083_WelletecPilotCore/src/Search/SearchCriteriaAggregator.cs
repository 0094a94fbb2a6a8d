/*
 * Combines criteria. The results of every Intersect criterion are intersected in list order, then
 * each Except criterion's result is subtracted. Callers fill the two lists after construction, and
 * at least one Intersect criterion is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public class SearchCriteriaAggregator : ISearchCriteria
    {
        public SearchCriteriaAggregator()
        {
            Intersect = new List<ISearchCriteria>();
            Except = new List<ISearchCriteria>();
        }

        public List<ISearchCriteria> Intersect { get; private set; }

        public List<ISearchCriteria> Except { get; private set; }

        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            HashSet<Guid> result = null;
            foreach (var searchCriteria in Intersect)
            {
                var criteria = searchCriteria.Run(indexStorage);
                // The first criterion's own set becomes the accumulator and is changed by the
                // later steps.
                if (result == null)
                    result = criteria;
                else
                    result.IntersectWith(criteria);
            }
            if (result == null)
                throw new System.InvalidOperationException("Invalid search criteria");
            foreach (var searchCriteria in Except)
            {
                var criteria = searchCriteria.Run(indexStorage);
                // For example, Intersect results {1,2,3} and {2,3,4} give {2,3}; an Except result
                // of {3} leaves {2}.
                result.ExceptWith(criteria);
            }
            return result;
        }

        public bool AffectsResult(DChange change)
        {
            // A change relevant to either list may alter the result.
            return Intersect.Union(Except).Any(x => x.AffectsResult(change));
        }
    }
}
