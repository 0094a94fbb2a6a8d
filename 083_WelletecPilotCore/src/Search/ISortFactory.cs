/*
 * Contract that creates a Lucene Sort for ordering search hits.
 */
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    public interface ISortFactory
    {
        Sort Create();
    }
}
