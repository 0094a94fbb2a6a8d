/*
 * Places facsimile adorners on the first page of a document and sends their edits to a modifier.
 * DrawFacsimiles creates one FacsimileAdorner per facsimile on page 0. It sets each adorner's
 * editability from the annotation proxy and the read-only flag, then adds it to the document
 * adorner layer. RemoveFacsimiles takes them all off again. Edits are saved only after SetModifier
 * has supplied a modifier; until then, change events are ignored.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Facsimile;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    public class FacsimileDrawer : IFacsimileDrawer
    {
        private readonly IDocumentLayer _documentLayer;
        private readonly IAnnotationProxy _annotationProxy;
        private IFacsimileModifier _facsimileModifier;
        private readonly List<FacsimileAdorner> _facsimileAdorners;
        private bool _isReadOnly;

        public FacsimileDrawer(IDocumentLayer documentLayer, IAnnotationProxy annotationProxy)
        {
            _documentLayer = documentLayer;
            _annotationProxy = annotationProxy;
            _facsimileAdorners = new List<FacsimileAdorner>();
        }

        public void SetModifier(IFacsimileModifier facsimileModifier, bool isReadOnly)
        {
            // The read-only flag only affects adorners created by later DrawFacsimiles calls;
            // adorners already drawn keep their edit setting.
            _isReadOnly = isReadOnly;
            _facsimileModifier = facsimileModifier;
        }

        public void RemoveFacsimiles()
        {
            foreach (var facsimileAdorner in _facsimileAdorners)
            {
                GetAdornerLayer().Remove(facsimileAdorner);
            }
            // The list is cleared after removal, so a second call does nothing until new adorners
            // are drawn.
            _facsimileAdorners.Clear();
        }

        private System.Windows.Documents.AdornerLayer GetAdornerLayer()
        {
            return _documentLayer.GetAdornerLayer(AdornerLayerType.Document);
        }

        public void DrawFacsimiles(IList<Facsimile> facsimiles)
        {
            var pageView = _documentLayer.GetFirstPageView();
            // Facsimiles are drawn only when the first page view shows page 0; if another page is
            // first in view, nothing is drawn.
            if (pageView == null || pageView.PageNumber != 0)
                return;

            var fixedPage = pageView;
            FacsimileAdorner facsimileAdorner;
            // Each call adds a new set of adorners to the list; those from earlier calls stay
            // until RemoveFacsimiles runs.
            foreach (var facsimile in facsimiles)
            {
                if (fixedPage != null)
                {
                    // An adorner is editable only when the proxy allows edits for that PositionId
                    // and the drawer is not read-only.
                    facsimileAdorner = new FacsimileAdorner(fixedPage, facsimile,
                                                            _annotationProxy.CanUserEdit(facsimile.PositionId) && !_isReadOnly);
                    facsimileAdorner.OnFacsimileChanged += FacsimileOnPositionChanged;
                    _facsimileAdorners.Add(facsimileAdorner);
                    _documentLayer.AddAdornerToLayer(AdornerLayerType.Document, facsimileAdorner);
                }
            }
        }

        private void FacsimileOnPositionChanged(object sender, FacsimileChangedEventArgs eventArgs)
        {
            if (_facsimileModifier != null)
            {
                _facsimileModifier.SaveFacsimile(eventArgs.Facsimile);
            }
        }
    }
}
