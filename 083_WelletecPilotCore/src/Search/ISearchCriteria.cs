/*
 * Search criteria run against an object index and tell whether a change or a person affects their
 * result, and whether they can be refreshed.
 */
using Lucene.Net.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchCriteria
    {
        ISearchResult Run(IObjectSearchIndex searchIndex);
        bool AffectsResult(INChange change, IObjectSearchIndex searchIndex);
        bool AffectsResult(INPerson person);

        bool IsRefreshable { get; }
    }
}
