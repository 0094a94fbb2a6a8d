/*
 * Builds search criteria from a search request, a person and a sort factory.
 */
using Lucene.Net.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchCriteriaFactory
    {
        ISearchCriteria Create(DSearchRequest searchRequest, INPerson person, ISortFactory sortFactory);
    }
}
