/*
 * Produces a stamped copy of a document's original stream by running each IPdfStamper extension
 * over it, and reports stamp moves and deletions to those same stampers. Every method builds a
 * fresh PdfDocumentContext from the extender's current DataObject and SelectedVersion.
 * CanLoadStamps is true when at least one stamper accepts that context, and like LoadStamps it
 * stops early without a DataObject.
 */
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.PdfStamps
{
  public class PdfStampsManager : IPdfStampsManager, IPdfStampPositionListener
  {
    private readonly IExtensionsService _extensionsService;
    private readonly ISdkRenderCommandsExtender _sdkRenderCommandsExtender;

    public PdfStampsManager(IExtensionsService extensionsService, ISdkRenderCommandsExtender sdkRenderCommandsExtender)
    {
      _extensionsService = extensionsService;
      _sdkRenderCommandsExtender = sdkRenderCommandsExtender;
    }

    public void LoadStamps(DocumentContext context)
    {
      if (context == null || _sdkRenderCommandsExtender.DataObject == null)
        return;

      // Dropping an earlier PdfStamps stream makes every load start from a new copy of Original,
      // instead of adding stamps onto old ones.
      if (context.StreamExists(DocumentUsageArea.PdfStamps))
        context.RemoveStream(DocumentUsageArea.PdfStamps);

      var stampsStream = context.CreateStream(DocumentUsageArea.PdfStamps);

      var originalStream = context.GetStream(DocumentUsageArea.Original);
      // CopyTo reads from the original stream's current position to its end.
      originalStream.CopyTo(stampsStream);

      var pdfDocumentContext = new PdfDocumentContext(_sdkRenderCommandsExtender.DataObject, _sdkRenderCommandsExtender.SelectedVersion);

      foreach (var stamper in _extensionsService.GetService<IPdfStamper>())
      {
        // The copy and each stamper leave the position at the end, so the stream is rewound before
        // every stamper reads it. Stampers run in the order the service returns them.
        stampsStream.Seek(0, SeekOrigin.Begin);
        stamper.AddStamps(stampsStream, PdfStamperMode.Editing, pdfDocumentContext);
      }

      stampsStream.Register();
    }

    public bool CanLoadStamps()
    {
      if (_sdkRenderCommandsExtender.DataObject == null)
        return false;

      var pdfDocumentContext = new PdfDocumentContext(_sdkRenderCommandsExtender.DataObject, _sdkRenderCommandsExtender.SelectedVersion);

      return _extensionsService.GetService<IPdfStamper>().Any(pdfStamper => pdfStamper.CanAddStamps(pdfDocumentContext));
    }

    public void OnStampPositionChanged(int pageNumber, string stampId, double x, double y)
    {
      var pdfDocumentContext = new PdfDocumentContext(_sdkRenderCommandsExtender.DataObject, _sdkRenderCommandsExtender.SelectedVersion);

      var args = new StampPositionArgs(stampId, x, y, pdfDocumentContext, false);

      foreach (var stamper in _extensionsService.GetService<IPdfStamper>())
      {
        stamper.OnStampPositionChanged(args);
      }
    }

    /// <summary>
    /// A deletion goes through the same OnStampPositionChanged call, with NaN coordinates and the
    /// deleted flag set to true.
    /// </summary>
    public void OnStampDeleted(int pageNumber, string stampId)
    {
      var pdfDocumentContext = new PdfDocumentContext(_sdkRenderCommandsExtender.DataObject, _sdkRenderCommandsExtender.SelectedVersion);

      var args = new StampPositionArgs(stampId, double.NaN, double.NaN, pdfDocumentContext, true);

      foreach (var stamper in _extensionsService.GetService<IPdfStamper>())
      {
        stamper.OnStampPositionChanged(args);
      }
    }
  }
}
