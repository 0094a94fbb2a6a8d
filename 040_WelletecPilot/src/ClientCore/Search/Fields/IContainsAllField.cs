/*
 * Fields implementing this build one search term that requires every given value.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IContainsAllField<T>
    {
        ISearchTerm ContainsAll(params T[] values);
    }
}
