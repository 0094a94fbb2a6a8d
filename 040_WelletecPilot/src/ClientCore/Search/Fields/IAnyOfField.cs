/*
 * Fields implementing this build one search term matching any of several values.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IAnyOfField<T>
    {
        ISearchTerm BeAnyOf(params T[] values);
    }
}
