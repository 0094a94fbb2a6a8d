/*
 * Wraps an already composed XPS stream as a printable document. The constructor builds a
 * DocumentContext over the stream with an XPS strategy. Both the injected stream and the print
 * tiles manager come from that context, and disposing this object disposes the context.
 * Annotations, graphic layer elements and barcode labels are not supplied.
 */
namespace Welletec.Pilot.XpsMerger.Another
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.XpsRender;
    using Welletec.Pilot.XpsRender.BarcodeLabels;
    using Welletec.Pilot.XpsRender.GraphicLayer;
    using Welletec.Pilot.XpsRender.Printer;
    using Welletec.Pilot.XpsRender.TileRender;
    using Welletec.Pilot.XpsRender.Tools;
    using PrinterSettings = Welletec.Pilot.XpsRender.Printer.PrinterSettings;

    internal class XpsPrintable : IXpsPrintable
    {
        private readonly DocumentContext _documentContext;

        internal XpsPrintable(Stream xpsStream, int pageCount, string printTitle)
        {
            PageCount = pageCount;
            PrintTitle = printTitle;
            _documentContext = new DocumentContext(xpsStream, new XpsDocumentStrategy());
        }

        public int PageCount { get; }

        /// <summary>
        /// Always reports page 1 as the page in view.
        /// </summary>
        public int ViewPageNumber => 1;

        public string PrintTitle { get; }

        public bool SupportsVectorPrinting => true;

        public Task<Stream> GetInjectedStreamAsync(PrinterSettings.IPrintable printable)
        {
            // The printable argument is ignored; the stream is the composed document the context
            // was made with.
            return Task.FromResult(_documentContext.GetStream(DocumentUsageArea.Original));
        }

        public DocumentContext GetDocumentContext()
        {
            return _documentContext;
        }

        /// <summary>
        /// The strategy is read before Task.Run, and tile manager creation then runs on a thread
        /// pool thread.
        /// </summary>
        public Task<ITilesManager> CreatePrintTilesManagerAsync(Stream printedStream)
        {
            var strategy = _documentContext.Strategy;
            return Task.Run(() => strategy.CreatePrintTilesManager(printedStream));
        }

        public Task<List<AnnotationContainer>> GetAnnotationsAsync()
        {
            // Returns a completed task whose result is null, so the caller receives null rather
            // than an empty list.
            return Task.FromResult<List<AnnotationContainer>>(null);
        }

        public List<GraphicLayerElement> GetGraphicLayerElements()
        {
            return null;
        }

        /// <summary>
        /// Has no setter and is never assigned, so it stays null.
        /// </summary>
        public BarcodeLabelContent BarcodeLabelsContent { get; }

        public void Dispose()
        {
            _documentContext?.Dispose();
        }
    }
}
