/*
 * Declares how comparison diff markers are drawn on document page views, how the diff rectangle to
 * show is chosen, how adorners are cleared and how the diff point is reported.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.DocumentComparer;

namespace Welletec.Pilot.Client.Compare
{
    interface ICompareCrossDrawer
    {
        void Draw(ReadOnlyCollection<DocumentPageView> viewerPageViews, int pageViewPageNumber, bool isMainDiff);
        void SetDiffToShow(DiffCooridnate diffRect);
        void RemoveAdorners();
        Point GetDiffPoint();
    }
}
