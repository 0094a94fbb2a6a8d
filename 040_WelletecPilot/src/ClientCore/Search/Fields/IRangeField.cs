/*
 * Builds a term between two bounds, inheriting existence checks from IField.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IRangeField<T> : IField
    {
        ISearchTerm BeInRange(T from, T to);
    }
}
