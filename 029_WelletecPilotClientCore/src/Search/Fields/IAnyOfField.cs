/*
 * Builds a search term that matches any one of the given values.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IAnyOfField<in T>
    {
        ISearchTerm BeAnyOf(params T[] values);
    }
}
