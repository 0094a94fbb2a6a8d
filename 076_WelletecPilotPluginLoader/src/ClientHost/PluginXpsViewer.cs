/*
 * Forwards every IXpsViewer call, unchanged, to the IXpsViewerTab given at construction, so its
 * behavior is that of that tab. Dispose does nothing, so listeners added with
 * SubscribeLeftMouseClick are not removed by it; only UnsubscribeLeftMouseClick removes them.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginXpsViewer : IXpsViewer
    {
        private readonly IXpsViewerTab _xpsViewerTab;

        public PluginXpsViewer(IXpsViewerTab xpsViewerTab)
        {
            _xpsViewerTab = xpsViewerTab;
        }

        /// <summary>
        /// Read from the tab on every access rather than cached.
        /// </summary>
        public int CurrentPageNumber => _xpsViewerTab.CurrentPageNumber;

        /// <summary>
        /// scale defaults to 1 when omitted, and the value is passed through unchanged.
        /// </summary>
        public void ZoomToElement(Guid id, double scale = 1)
        {
            _xpsViewerTab.ZoomToElement(id, scale);
        }

        public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            _xpsViewerTab.SubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            _xpsViewerTab.UnsubscribeLeftMouseClick(leftMouseClickListener);
        }

        /// <summary>
        /// One flag covers the whole elementIds list, which is passed to the tab as given.
        /// </summary>
        public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden)
        {
            _xpsViewerTab.SetGraphicLayerElementsVisibility(elementIds, hidden);
        }

        public void ShowDocument(Guid documentId)
        {
            _xpsViewerTab.ShowDocument(documentId);
        }

        public void SetAnnotationsFilter(string caption, string searchString)
        {
            _xpsViewerTab.SetAnnotationsFilter(caption,searchString);
        }

        public void ZoomToFit(int pageNumber)
        {
            _xpsViewerTab.ZoomToFit(pageNumber);
        }

        public void ZoomIn()
        {
            _xpsViewerTab.ZoomIn();
        }

        public void ZoomOut()
        {
            _xpsViewerTab.ZoomOut();
        }

        public void Dispose()
        {
        }
    }
}
