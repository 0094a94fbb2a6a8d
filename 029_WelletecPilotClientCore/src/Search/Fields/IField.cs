/*
 * An empty marker interface, plus a typed contract for equality and exists terms that is
 * contravariant in T.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IField
    {
    }

    public interface IField<in T> : IField
    {
        ISearchTerm Be(T value);

        ISearchTerm Exists();
    }
}
