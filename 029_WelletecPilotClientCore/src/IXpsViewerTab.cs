/*
 * Controls an XPS viewer tab. It covers zooming, page fitting and showing a document. It also
 * filters annotations, hides graphic layer elements and manages left-click listeners.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore
{
    public interface IXpsViewerTab
    {
        /// <summary>
        /// Scale defaults to 1 when omitted.
        /// </summary>
        void ZoomToElement(Guid id, double scale = 1);

        /// <summary>
        /// Unsubscribing takes the listener itself, so keep the reference that was subscribed.
        /// </summary>
        void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);
        void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);

        void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden);

        void ShowDocument(Guid documentId);

        void SetAnnotationsFilter(string caption, string searchString);

        void ZoomToFit(int pageNumber);

        void ZoomIn();

        void ZoomOut();

        int CurrentPageNumber { get; }
    }
}
