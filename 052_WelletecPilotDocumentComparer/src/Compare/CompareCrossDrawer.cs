/*
 * Draws a cross adorner over the difference chosen by SetDiffToShow. At most one cross is shown,
 * because Draw removes the previous one first. A new cross is added only when that difference's
 * page view is loaded. GetDiffPoint returns the difference's top-left corner, or the origin when
 * none is chosen, and callers use it as a scroll target and main-difference key.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    public class CompareCrossDrawer : ICompareCrossDrawer
    {
        private readonly AdornerLayer _adornerLayer;
        private Adorner _crossAdorner;
        private DiffCooridnate _diffRect;

        public CompareCrossDrawer(AdornerLayer adornerLayer)
        {
            _adornerLayer = adornerLayer;
        }

        public void Draw(ReadOnlyCollection<DocumentPageView> viewerPageViews, int pageViewPageNumber, bool isMainDiff)
        {
            // With no difference chosen the call does nothing, leaving any existing cross in
            // place.
            if (_diffRect == null) return;
            RemoveAdorners();

            // The page is found by the difference's own page number; if it is not loaded, the old
            // cross is already gone and nothing is drawn.
            var pageView = viewerPageViews.FirstOrDefault(p => p.IsLoaded && p.PageNumber == _diffRect.PageNumber);
            if (pageView == null) return;

            var crossControl = new CompareCrossControl(pageView, _diffRect.BoundsRect, isMainDiff);
            _crossAdorner = new CompareCrossAdorner(pageView, crossControl);
            _adornerLayer.AddAdornerToLayer(_crossAdorner, 2);
        }

        public void SetDiffToShow(DiffCooridnate diffRect)
        {
            _diffRect = diffRect;
        }

        public void RemoveAdorners()
        {
            // Nothing happens when no cross is shown.
            if (_crossAdorner == null) return;
            _adornerLayer.Remove(_crossAdorner);
            _crossAdorner = null;
        }

        public Point GetDiffPoint()
        {
            if (_diffRect != null)
                return _diffRect.BoundsRect.TopLeft;

            // With no difference chosen the origin is returned.
            return new Point(0, 0);
        }
    }
}
