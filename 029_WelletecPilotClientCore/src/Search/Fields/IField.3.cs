/*
 * Base search field contract, yielding a term that tests whether the field exists.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public interface IField
    {
        ISearchTerm Exists();
    }
}
