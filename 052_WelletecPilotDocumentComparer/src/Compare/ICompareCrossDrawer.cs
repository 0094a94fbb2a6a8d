/*
 * Contract for marking a chosen difference on a viewer's page views as adorners, removing them,
 * and reporting the difference's point.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    public interface ICompareCrossDrawer
    {
        /// <summary>
        /// isMainDiff separates the main difference from others drawn on the same pages.
        /// </summary>
        void Draw(ReadOnlyCollection<DocumentPageView> viewerPageViews, int pageViewPageNumber, bool isMainDiff);
        void SetDiffToShow(DiffCooridnate diffRect);
        void RemoveAdorners();
        Point GetDiffPoint();
    }
}
