/*
 * Manages difference-highlight adorners for a document view: one per page number in the main
 * adorner layer, plus one each on the vertical and horizontal scroll bars, all built by the
 * IDiffAdornerFactory passed to SetFactory. Draw rebuilds a single page's adorner and the
 * scroll-bar methods replace theirs. RemoveAdorners clears everything and drops the factory, so
 * SetFactory must be called again before anything is drawn.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public class DifferenceDrawer : IDifferenceDrawer
    {
        private readonly AdornerLayer _adornerLayer;

        //Dictionary<номер страницы, адорнер>
        private Dictionary<int, AbstractDiffAdorner> _pageDiffAdorners;

        /// <summary>
        /// Null before SetFactory and after RemoveAdorners, and every draw method returns early
        /// while it is null.
        /// </summary>
        private IDiffAdornerFactory _adornerFactory;
        private readonly AdornerLayer _verticalSrollBarAdornerLayer;
        private readonly AdornerLayer _horizontalSrollBarAdornerLayer;
        private AbstractDiffAdorner _scrollBarAdornerV;
        private AbstractDiffAdorner _scrollBarAdornerH;

        public DifferenceDrawer(AdornerLayer adornerLayer, AdornerLayer verticalSrollBarAdornerLayer, AdornerLayer horizontalSrollBarAdornerLayer)
        {
            _adornerLayer = adornerLayer;
            _pageDiffAdorners = new Dictionary<int, AbstractDiffAdorner>();
            _verticalSrollBarAdornerLayer = verticalSrollBarAdornerLayer;
            _horizontalSrollBarAdornerLayer = horizontalSrollBarAdornerLayer;
        }

        /// <summary>
        /// Page adorners are emptied and taken out of the layer, the factory is cleared, and the
        /// scroll-bar adorners leave their layers; the scroll-bar fields keep their references, and
        /// the next scroll-bar draw clears them again before replacing them.
        /// </summary>
        public void RemoveAdorners()
        {
            foreach (var adorner in _pageDiffAdorners.Values)
            {
                adorner.ClearAdorner();
                _adornerLayer.Remove(adorner);
            }

            _pageDiffAdorners.Clear();
            _pageDiffAdorners = new Dictionary<int, AbstractDiffAdorner>();

            if (_adornerFactory != null)
            {
                _adornerFactory.Clear();
                _adornerFactory = null;
            }

            if (_scrollBarAdornerV != null)
            {
                if (_verticalSrollBarAdornerLayer != null) _verticalSrollBarAdornerLayer.Remove(_scrollBarAdornerV);
                _scrollBarAdornerV.ClearAdorner();
            }

            if (_scrollBarAdornerH != null)
            {
                if (_horizontalSrollBarAdornerLayer != null) _horizontalSrollBarAdornerLayer.Remove(_scrollBarAdornerH);
                _scrollBarAdornerH.ClearAdorner();
            }
        }

        public void Draw(ReadOnlyCollection<DocumentPageView> pageViews, int pageNumber)
        {
            // Only pages that the current factory reports as containing differences are drawn.
            if (_adornerFactory == null || !_adornerFactory.Contains(pageNumber))
                return;

            // The page's previous adorner has its canvas emptied and its entry dropped before a
            // new one is built.
            if (_pageDiffAdorners.ContainsKey(pageNumber))
            {
                _pageDiffAdorners[pageNumber].ClearAdorner();
                _pageDiffAdorners.Remove(pageNumber);
            }

            // Uses the first loaded view that shows this page. If no such view is loaded yet, the
            // page gets no adorner until Draw is called again.
            var documentPageView = pageViews.FirstOrDefault(p => p.IsLoaded && p.PageNumber == pageNumber);
            if (documentPageView != null)
            {
                _pageDiffAdorners[pageNumber] = _adornerFactory.Create(documentPageView, pageNumber);
                AdornerHelper.AddAdornerToLayer(_adornerLayer, _pageDiffAdorners[pageNumber], 1);
            }
        }

        public void DrawDifferenceOnVerticalScrollbar(ScrollBar scrollBarVertical, double h)
        {
            if (_adornerFactory == null)
                return;

            _scrollBarAdornerV?.ClearAdorner();
            // The factory may return null, and in that case nothing is added to the layer.
            _scrollBarAdornerV = _adornerFactory.CreateScrollAdorner(scrollBarVertical, h);
            if (_scrollBarAdornerV != null)
                _verticalSrollBarAdornerLayer?.Add(_scrollBarAdornerV);
        }

        public void DrawDifferenceOnHorizontalScrollbar(ScrollBar scrollBarHorizontal, double w)
        {
            if (_adornerFactory == null)
                return;

            _scrollBarAdornerH?.ClearAdorner();
            _scrollBarAdornerH = _adornerFactory.CreateScrollAdorner(scrollBarHorizontal, w);
            if (_scrollBarAdornerH != null)
                _horizontalSrollBarAdornerLayer?.Add(_scrollBarAdornerH);
        }

        /// <summary>
        /// The factory stays in use for all draw calls until RemoveAdorners sets it back to null.
        /// </summary>
        public void SetFactory(IDiffAdornerFactory factory)
        {
            _adornerFactory = factory;
        }
    }
}
