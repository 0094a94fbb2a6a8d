/*
 * Plugs custom text selection into the document viewer. It prepares each page's content grid,
 * receives the viewer's mouse down, move and up events, and answers selection queries as anchor
 * and end points, quad arrays and page numbers. It also runs text search, reporting to an
 * ITextSearchListener, highlights results, and exposes image and table selection through Try
 * methods and an ObjectSelectionChanged event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface ITextSelectionBehavior
    {
        bool OverridesDefault { get; }
        void InitPageContent(Grid grid, FixedPage fixedPage, DocumentPageView pageView);
        void OnMouseDown(MouseButtonEventArgs e);
        void OnMouseMove(MouseEventArgs e);
        void OnMouseUp(MouseButtonEventArgs e);

        void CopySelectedText();
        /// <summary>
        /// Takes the viewer as an argument, unlike the other selection queries.
        /// </summary>
        bool IsTextSelected(IDocumentViewer viewer);
        (Point anchor, Point end) GetSelectionArea();
        Point GetSelectionAnchor();
        float[] GetSelectionQuads();
        int GetSelectionPageNumber();
        System.Threading.Tasks.Task<bool> HandleSearch(TextSearchRequest search, bool searchUp, bool forceNewSearch, ITextSearchListener listener);
        void ScrollAndSelectText(int pageIndex, Welletec.Pilot.DataClasses.Quad2D quad);
        void HighlightSearchResults(System.Collections.Generic.IEnumerable<TextSearchResult> results);
        void ClearSearchHighlights();
        bool TryGetImageSelection(out int pageIndex, out FZRectangle area);
        bool TryGetTableSelection(out int pageIndex, out PageTable table);
        void SelectTable(int pageIndex, PageTable table);
        event System.EventHandler ObjectSelectionChanged;
        void SelectTextInArea(int pageIndex, FZRectangle area);
        void UnselectAll();
    }
}
