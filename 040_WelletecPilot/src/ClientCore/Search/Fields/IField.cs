/*
 * The base builds existence terms for any field, and the generic form adds typed equality terms.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IField
    {
        ISearchTerm Exists();
    }

    public interface IField<T> : IField
    {
        ISearchTerm Be(T value);
    }
}
