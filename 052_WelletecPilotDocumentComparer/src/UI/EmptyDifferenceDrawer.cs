/*
 * IDifferenceDrawer whose methods all ignore their arguments and draw nothing, so it can stand
 * wherever a drawer is required but no differences should appear.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.DocumentComparer.UI
{
    internal class EmptyDifferenceDrawer : IDifferenceDrawer
    {
        public void RemoveAdorners() { }
        public void Draw(ReadOnlyCollection<DocumentPageView> pageViews, int pageNumber) { }
        public void DrawDifferenceOnVerticalScrollbar(ScrollBar scrollBarVertical, double height) { }
        public void DrawDifferenceOnHorizontalScrollbar(ScrollBar scrollBarHorizontal, double width) { }

        public void SetFactory(IDiffAdornerFactory factory) { }
        public void SetCross(DiffCooridnate diffRect) { }
    }
}
