/*
 * Holds the person and the person-change check shared by task searches whose queries depend on
 * that person's positions and boss-of list.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    internal abstract class TaskSearchCriteriaBase : ISearchCriteria
    {
        protected INPerson _person;

        public abstract ISearchResult Run(ISearchIndex searchIndex);
        public abstract bool AffectsResult(INChange change, ISearchIndex searchIndex);

        protected TaskSearchCriteriaBase(INPerson person)
        {
            _person = person;
        }

        public bool AffectsResult(INPerson person)
        {
            var oldPerson = _person;
            if (oldPerson.Id != person.Id)
                return false;
            // The new person is stored even when nothing else differs, so later Run calls build
            // their queries from the latest positions; a different id leaves the stored person
            // unchanged.
            _person = person;
            return !oldPerson.Positions.SequenceEqualIgnoreOrder(person.Positions) || !oldPerson.BossOf.SequenceEqualIgnoreOrder(person.BossOf);
        }

        public bool IsRefreshable
        {
            get { return true; }
        }
    }
}
