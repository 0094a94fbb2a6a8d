/*
 * Implements ITextSelectionBehavior for the built-in WPF viewer and does little work itself.
 * Copying goes through the routed Copy command, and selection state is read from the viewer's
 * non-public TextSelection property. The selection geometry, anchor, page lookup,
 * scroll-and-select and unselect methods throw NotSupportedException. The mouse, highlight, area
 * and table selection members do nothing or report no result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.TileRender;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Welletec.Pilot.XpsRender.Viewer
{
    internal class WpfTextSelectionBehavior : ITextSelectionBehavior
    {
        public bool OverridesDefault => false;

        public void InitPageContent(Grid grid, System.Windows.Documents.FixedPage fixedPage, System.Windows.Controls.Primitives.DocumentPageView pageView)
        {
        }

        public void OnMouseDown(MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(MouseEventArgs e)
        {
        }

        public void OnMouseUp(MouseButtonEventArgs e)
        {
        }

        public void CopySelectedText()
        {
            // With a null target, WPF routes the command to the element that holds keyboard focus,
            // so the copy acts on whatever element has focus.
            ApplicationCommands.Copy.Execute(null, null);
        }

        public bool IsTextSelected(IDocumentViewer viewer)
        {
            // The property is read by reflection from the viewer's runtime type; if that type has
            // no such non-public property, GetProperty yields null and GetValue throws.
            var pair = viewer.GetType().GetProperty("TextSelection", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(viewer, null) as System.Windows.Documents.TextSelection;
            // A value that is not a TextSelection, or an empty selection, counts as nothing
            // selected.
            return !String.IsNullOrEmpty(pair?.Text);
        }

        public (Point, Point) GetSelectionArea()
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public Point GetSelectionAnchor()
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public float[] GetSelectionQuads()
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public int GetSelectionPageNumber()
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public void UnselectAll()
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public Task<bool> HandleSearch(TextSearchRequest search, bool searchUp, bool forceNewSearch, ITextSearchListener listener)
        {
            // Completes at once with false without searching, and the listener is not called.
            return Task.FromResult(false);
        }

        public void ScrollAndSelectText(int pageIndex, Quad2D quad)
        {
            throw new NotSupportedException("Use AnnotationService instead");
        }

        public void HighlightSearchResults(IEnumerable<TextSearchResult> results)
        {
        }

        public void ClearSearchHighlights()
        {
        }

        public event EventHandler ObjectSelectionChanged
        {
            // Subscriptions are discarded, so handlers are never invoked.
            add { }
            remove { }
        }

        public bool TryGetImageSelection(out int pageIndex, out FZRectangle area)
        {
            // Reports no image selection: page -1, a default rectangle and false.
            pageIndex = -1;
            area = default;
            return false;
        }

        public void SelectTextInArea(int pageIndex, FZRectangle area)
        {
        }

        public bool TryGetTableSelection(out int pageIndex, out PageTable table)
        {
            pageIndex = -1;
            table = null;
            return false;
        }

        public void SelectTable(int pageIndex, PageTable table)
        {
        }
    }
}
