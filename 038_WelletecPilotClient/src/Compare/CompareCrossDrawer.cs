/*
 * Draws one cross marker over the selected difference in a WPF adorner layer, holding at most one
 * adorner at a time. SetDiffToShow stores the difference. Draw replaces any earlier adorner with a
 * new one on the loaded page view whose number matches that difference, and RemoveAdorners takes
 * it away. GetDiffPoint gives the difference's top-left corner, or the origin when no difference
 * is set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.DocumentComparer;

namespace Welletec.Pilot.Client.Compare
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

        public void Draw(System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.Primitives.DocumentPageView> viewerPageViews, int pageViewPageNumber, bool isMainDiff)
        {
            // With no difference set, any existing cross is left in place.
            if (_diffRect == null) return;

            RemoveAdorners();
            // The page is taken from the stored difference, not from pageViewPageNumber. If that
            // page is not loaded, the old cross is still removed and no new one is drawn.
            var view = viewerPageViews.FirstOrDefault(p => p.IsLoaded && p.PageNumber == _diffRect.PageNumber);
            if (view != null)
            {
                var control = new Welletec.Pilot.XpsRender.Compare.CompareCrossControl(view, _diffRect.BoundsRect, isMainDiff);
                _crossAdorner = new Welletec.Pilot.XpsRender.Compare.CompareCrossAdorner(view, control);
                AdornerHelper.AddAdornerToLayer(_adornerLayer, _crossAdorner, AdornerHelper.Layer.Diff);
            }
        }

        public void SetDiffToShow(DiffCooridnate diffRect)
        {
            _diffRect = diffRect;
        }

        public void RemoveAdorners()
        {
            if (_crossAdorner != null)
            {
                _adornerLayer.Remove(_crossAdorner);
                _crossAdorner = null;
            }
        }

        public Point GetDiffPoint()
        {
            // Callers compare this point against their difference list, so the origin stands for a
            // missing difference.
            return _diffRect != null ? _diffRect.BoundsRect.TopLeft : new Point(0d, 0d);
        }
    }
}
