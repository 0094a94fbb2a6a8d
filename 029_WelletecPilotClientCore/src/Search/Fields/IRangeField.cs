/*
 * Adds a search term bounded by a from value and a to value.
 */
using System.Linq;
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IRangeField<in T> : IField
    {
        ISearchTerm BeInRange(T from, T to);
    }
}
