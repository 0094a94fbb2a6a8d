/*
 * Exports the XPS viewer to MEF and forwards page, zoom, mouse-click subscription, layer
 * visibility, document and annotation filter calls to the wrapped viewer. Only ZoomToElement adds
 * its own check, rejecting a scale outside 0 to 1 before anything reaches the viewer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IXpsViewer))]
  class XpsViewer : IXpsViewer
  {
    private readonly IXpsViewer _xpsViewer;

    public XpsViewer(IXpsViewer xpsViewer)
    {
      // A null viewer fails here rather than on the first property read or call.
      if (xpsViewer == null)
      {
        throw new ArgumentNullException(nameof(xpsViewer));
      }

      _xpsViewer = xpsViewer;
    }

    public int CurrentPageNumber => _xpsViewer.CurrentPageNumber;

    public void ZoomToElement(Guid id, double scale = 1)
    {
      // Both bounds are inclusive: 0 and the default 1 pass, while 1.5 or -0.1 throw
      // ArgumentOutOfRangeException carrying the rejected value.
      if (scale < 0 || scale > 1)
      {
        throw new ArgumentOutOfRangeException(nameof(scale), scale,
          "Scale must be greater than or equal to 0 and less than or equal to 1");
      }
      _xpsViewer.ZoomToElement(id, scale);
    }

    public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
    {
      _xpsViewer.SubscribeLeftMouseClick(leftMouseClickListener);
    }

    public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
    {
      _xpsViewer.UnsubscribeLeftMouseClick(leftMouseClickListener);
    }

    public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden)
    {
      _xpsViewer.SetGraphicLayerElementsVisibility(elementIds, hidden);
    }

    public void ShowDocument(Guid documentId)
    {
      _xpsViewer.ShowDocument(documentId);
    }

    public void SetAnnotationsFilter(string caption, string searchString)
    {
      _xpsViewer.SetAnnotationsFilter(caption, searchString);
    }

    public void ZoomToFit(int pageNumber)
    {
      _xpsViewer.ZoomToFit(pageNumber);
    }

    public void ZoomIn()
    {
      _xpsViewer.ZoomIn();
    }

    public void ZoomOut()
    {
      _xpsViewer.ZoomOut();
    }
  }
}
