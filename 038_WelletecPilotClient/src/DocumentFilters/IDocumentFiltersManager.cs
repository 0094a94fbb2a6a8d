/*
 * Manager contract whose single operation invalidates the document filters.
 */
namespace Welletec.Pilot.Client.DocumentFilters
{
    public interface IDocumentFiltersManager
    {
        void InvalidateFilters();
    }
}
