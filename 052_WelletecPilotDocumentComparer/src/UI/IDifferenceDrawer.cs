/*
 * Contract for drawing differences as adorners on page views and on both scroll bars, and for
 * removing them again.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public interface IDifferenceDrawer
    {
        void RemoveAdorners();
        void Draw(ReadOnlyCollection<DocumentPageView> pageViews, int pageNumber);
        void DrawDifferenceOnVerticalScrollbar(ScrollBar scrollBarVertical, double height);
        void DrawDifferenceOnHorizontalScrollbar(ScrollBar scrollBarHorizontal, double width);
        /// <summary>
        /// The factory set here is the one used to create the adorners.
        /// </summary>
        void SetFactory(IDiffAdornerFactory factory);
    }
}
