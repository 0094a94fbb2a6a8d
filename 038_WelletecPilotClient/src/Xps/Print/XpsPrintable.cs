/*
 * Prepares one document of a print list for printing. The first file whose name looks like XPS or
 * PDF is loaded on first use and cached together with its document strategy.
 * GetInjectedStreamAsync triggers that load and returns the document stream, stamped with the
 * micromark text for XPS files when micromarks are on. GetDocumentContext and
 * CreatePrintTilesManagerAsync read the cached context, so they rely on GetInjectedStreamAsync
 * having completed first; Dispose drops the cache, so the next print loads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using IPrintable = Welletec.Pilot.XpsRender.Printer.PrinterSettings.IPrintable;

namespace Welletec.Pilot.Client.Xps.Print
{
    /// <summary>
    /// A document of the batch print list: its first XPS or PDF file, loaded when it is printed,
    /// with the micromark (its number in the list) on its pages when micromarks are on.
    /// </summary>
    internal class XpsPrintable : IXpsPrintable
    {
        private readonly IDocumentSource _doc;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// The settings, the switch and the priority are read through delegates at print time, so
        /// changes made after construction still apply.
        /// </summary>
        private readonly Func<MicromarkSettings> _getMicromarkSettings;
        private readonly Func<bool> _isMicromarksEnabled;
        private readonly Func<int> _getPriority;
        private DocumentContext _documentContext;

        public XpsPrintable(IDocumentSource doc, IContextWrapper context, IContextThreadDispatcher dispatcher,
            Func<MicromarkSettings> getMicromarkSettings, Func<bool> isMicromarksEnabled, Func<int> getPriority)
        {
            _doc = doc;
            _context = context;
            _dispatcher = dispatcher;
            _getMicromarkSettings = getMicromarkSettings;
            _isMicromarksEnabled = isMicromarksEnabled;
            _getPriority = getPriority;
        }

        /// <summary>
        /// Null when the document has no files or none with an XPS- or PDF-like name.
        /// </summary>
        private INFile File => _doc.Files?.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());

        public int PageCount => _doc.PageCount;

        public int ViewPageNumber => 1;

        public string PrintTitle { get; set; }

        /// <summary>
        /// Only an XPS document prints as vector; a PDF goes as the renderer's images.
        /// </summary>
        public bool SupportsVectorPrinting => File?.Name.IsXpsAlike() ?? false;

        public BarcodeLabelContent BarcodeLabelsContent => null;

        public async Task<Stream> GetInjectedStreamAsync(IPrintable printable)
        {
            var context = await GetDocumentContextAsync();
            var stream = context.GetStream(DocumentUsageArea.Original);
            // PDFs, and any document while micromarks are off, get the loaded stream untouched.
            if (!_isMicromarksEnabled() || !SupportsVectorPrinting)
                return stream;

            return XpsTools.InjectMicromarks(stream, GetMicromarkDescription(), _dispatcher);
        }

        public DocumentContext GetDocumentContext()
        {
            // Null until GetDocumentContextAsync has finished loading, and again after Dispose.
            return _documentContext;
        }

        public Task<ITilesManager> CreatePrintTilesManagerAsync(Stream printedStream)
        {
            // The strategy is read on the calling thread; only building the tiles manager runs on
            // the thread pool.
            var strategy = _documentContext.Strategy;
            return Task.Run(() => strategy.CreatePrintTilesManager(printedStream));
        }

        public Task<List<AnnotationContainer>> GetAnnotationsAsync()
        {
            return Task.FromResult<List<AnnotationContainer>>(null);
        }

        public List<GraphicLayerElement> GetGraphicLayerElements()
        {
            return null;
        }

        public void Dispose()
        {
            _documentContext?.Dispose();
            _documentContext = null;
        }

        private Task<DocumentContext> GetDocumentContextAsync()
        {
            // Later calls reuse the first loaded context instead of loading the file again.
            if (_documentContext != null)
                return Task.FromResult(_documentContext);

            var file = File;
            if (file == null)
                throw new InvalidOperationException(Properties.Resources.NoXpsFilesInChosenElements);

            // The loader reports through an event, so the completion source turns that callback
            // into the returned task.
            var result = new TaskCompletionSource<DocumentContext>();
            var loader = _context.GetFileLoadOperationFactory().Create(file);
            loader.Completed += (sender, e) =>
            {
                if (!loader.IsCompletedSuccessfully())
                {
                    // A failure without its own error still faults the task, with the file name as
                    // the message.
                    result.TrySetException(e.Error ?? new IOException(file.Name));
                    return;
                }

                // The strategy is chosen by file name: PDF-like names get the PDF strategy, all
                // others the XPS one.
                IDocumentStrategy strategy = file.Name.IsPdfAlike() ? new PdfDocumentStrategy() : new XpsDocumentStrategy();
                _documentContext = new DocumentContext(e.GetStream(), strategy);
                result.TrySetResult(_documentContext);
            };
            loader.Start();
            return result.Task;
        }

        private TextGlyphDescription GetMicromarkDescription()
        {
            // The text is the priority number, so priority 3 prints "3"; a font size of 0 or less
            // falls back to 8.
            var settings = _getMicromarkSettings();
            // The alignment's name is split by prefix and suffix: a name like "LeftTop" gives Left
            // and Top, "RightBottom" gives Right and Bottom; any other prefix gives Center, and
            // any other suffix gives Bottom.
            var alignment = settings.Alignment.ToString();
            return new TextGlyphDescription
            {
                UnicodeString = _getPriority().ToString(),
                FontSize = settings.FontSize > 0 ? settings.FontSize : 8,
                OffsetX = settings.HorizontalOffset,
                OffsetY = settings.VerticalOffset,
                HorizontalAlignment = alignment.StartsWith("Left") ? HorizontalAlignment.Left : alignment.StartsWith("Right") ? HorizontalAlignment.Right : HorizontalAlignment.Center,
                VerticalAlignment = alignment.EndsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom
            };
        }
    }
}
