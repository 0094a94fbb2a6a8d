/*
 * Defines what viewer code needs from a find toolbar: header text, search-progress updates and an
 * end-of-document notice.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IFindToolbar
    {
        string Header { get; }

        void UpdateHeader(SearchState searchState, int? currentResultIndex, int? resultCount);

        void ShowEndDocumentMessage(string searchText, bool searchUp);
    }
}
