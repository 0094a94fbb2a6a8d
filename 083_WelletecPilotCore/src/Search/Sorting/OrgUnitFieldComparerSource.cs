/*
 * Gives Lucene sorting a comparer factory for org-unit fields. Every comparer it creates shares
 * one read-only map from positions to people.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.Sorting
{
    public class OrgUnitFieldComparerSource : FieldComparerSource
    {
        private readonly IReadOnlyDictionary<int, INPerson> _peopleByPositions;
        
        public OrgUnitFieldComparerSource(IReadOnlyDictionary<int, INPerson> peopleByPositions)
        {
            _peopleByPositions = peopleByPositions;
        }

        /// <summary>
        /// sortPos is not forwarded. Each comparer gets the same dictionary instance.
        /// </summary>
        public override FieldComparer NewComparer(string fieldname, int numHits, int sortPos, bool reversed)
        {
            return new OrgUnitTitleComparer(fieldname, _peopleByPositions, numHits, reversed);
        }
    }
}
