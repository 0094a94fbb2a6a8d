/*
 * Drives an open XPS view: page number, zooming, document switching, annotation filtering and
 * graphic-layer visibility. Left-click listeners are added and removed by passing the same
 * listener instance. ZoomToElement's scale defaults to 1.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IXpsViewer
    {
        int CurrentPageNumber { get; }
        void ZoomToElement(Guid id, double scale = 1);
        void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);
        void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);
        void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden);
        void ShowDocument(Guid documentId);
        void SetAnnotationsFilter(string caption, string searchString);
        void ZoomToFit(int pageNumber);
        void ZoomIn();
        void ZoomOut();
    }
}
