/*
 * Adds a term for a single exact value to the basic existence check.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IField<in T> : IField
    {
        ISearchTerm Be(T value);
    }
}
