/*
 * Base search field contract, whose Exists method builds a term checking that the field is
 * present.
 */
namespace Welletec.Pilot.Client.Search
{
    public interface IField
    {
        ISearchTerm Exists();
    }
}
