/*
 * Supplies everything a print needs from an open document. This covers a stream with injected
 * content for given print settings, and a tiles manager built over a printed stream for rendering.
 * It also covers annotations, graphic layer elements, barcode labels, page counts and the title.
 * SupportsVectorPrinting reports whether vector output is available.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsRender.Printer
{
    public interface IXpsPrintable : IDisposable
    {
        Task<Stream> GetInjectedStreamAsync(IPrintable printable);
        DocumentContext GetDocumentContext();
        Task<ITilesManager> CreatePrintTilesManagerAsync(Stream printedStream);

        Task<List<AnnotationContainer>> GetAnnotationsAsync();
        List<GraphicLayerElement> GetGraphicLayerElements();

        BarcodeLabelContent BarcodeLabelsContent { get; }
        int PageCount { get; }
        int ViewPageNumber { get; }
        string PrintTitle { get; }

        bool SupportsVectorPrinting { get; }
    }
}
