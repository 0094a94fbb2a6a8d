/*
 * Exports the XPS renderer to MEF and returns the wrapped renderer's bitmap streams for an XPS
 * stream at the given scale.
 */
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IXpsRender))]
  public class XpsRenderer : IXpsRender
  {
    private readonly IXpsRender _xpsRender;

    public XpsRenderer(IXpsRender xpsRender)
    {
      if (xpsRender == null)
      {
        throw new ArgumentNullException(nameof(xpsRender));
      }

      _xpsRender = xpsRender;
    }

    public IEnumerable<Stream> RenderXpsToBitmap(Stream stream, double scale)
    {
      // Scale is not range-checked here, unlike the viewer's zoom.
      return _xpsRender.RenderXpsToBitmap(stream, scale);
    }
  }
}
