/*
 * Builds a search term that requires the field to contain every given value.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IContainsAllField<in T>
    {
        ISearchTerm ContainsAll(params T[] values);
    }
}
