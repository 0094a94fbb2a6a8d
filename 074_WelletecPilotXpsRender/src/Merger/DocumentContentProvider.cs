/*
 * Produces a readable stream of a document's content for merging. XPS-like files are opened as a
 * package and get graphic layer elements, floating text labels and then barcodes injected,
 * according to the flags set in the strategy. Each step takes the previous step's stream as its
 * input. PDF-like files are opened from disk as they are, and any other path throws
 * NotSupportedException. Text-label and barcode injection go through MergeBarcodeLabels, which
 * runs them on an STA thread and rethrows their failure on the calling thread.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Merger
{
    public class DocumentContentProvider : IDocumentContentProvider
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;

        public DocumentContentProvider(IContextThreadDispatcher dispatcher, IProjectionsRepository repository)
        {
            _dispatcher = dispatcher;
            _repository = repository;
        }

        public Stream GetStream(IFileInfo fileInfo, DocumentContentStrategy strategy)
        {
            if (fileInfo.FilePath.IsXpsAlike())
            {
                using (var orig = File.OpenRead(fileInfo.FilePath))
                {
                    Stream stream = orig.CreateMemoryStream();
                    using (Package p = Package.Open(orig))
                    {
                        // Equals tests for Standard as an exact value, not as a flag. It returns a
                        // new stream on the untouched file, and no injection runs.
                        if (strategy.Equals(DocumentContentStrategy.Standard))
                        {
                            return File.OpenRead(fileInfo.FilePath);
                        }

                        // The flags are tested one by one in a fixed order. With EmbedGraphicLayer
                        // and EmbedBarcodes both set, barcodes are merged into the stream that
                        // already carries the graphic layer.
                        if (strategy.HasFlag(DocumentContentStrategy.EmbedGraphicLayer))
                        {
                            var elements = p.GetGraphicLayerElements(_dispatcher);
                            // When no elements are found, stream keeps the value it was given
                            // before the package was opened.
                            if (elements.Count > 0)
                                stream = orig.InjectGraphicLayerElements(elements.ToList(), _dispatcher);
                        }

                        // Text labels and barcodes are merged in separate calls, and each call
                        // passes null for the other's content.
                        if (strategy.HasFlag(DocumentContentStrategy.EmbedTextLabel))
                        {
                            var textLabels = p.GetFloatingTextLabels();
                            if (!string.IsNullOrEmpty(textLabels))
                                stream = MergeBarcodeLabels(stream, textLabels, null);
                        }

                        if (strategy.HasFlag(DocumentContentStrategy.EmbedBarcodes))
                        {
                            string barcodeConfiguration = p.GetNotInjectedBarcode();
                            if (!string.IsNullOrEmpty(barcodeConfiguration))
                                stream = MergeBarcodeLabels(stream, null, barcodeConfiguration);
                        }
                    }

                    return stream;
                }
            }

            // PDF-like files ignore the strategy entirely.
            if (fileInfo.FilePath.IsPdfAlike())
            {
                return File.OpenRead(fileInfo.FilePath);
            }

            throw new NotSupportedException(fileInfo.FilePath);
        }

        /// <summary>
        /// Runs InjectBarcodeLabels inside ThreadUtils.DoInSTAThread. An exception raised there is
        /// stored in the closure and thrown again after DoInSTAThread returns, so the caller of
        /// GetStream still sees it.
        /// </summary>
        private Stream MergeBarcodeLabels(Stream docStream, string textLabels, string barcodeConfiguration)
        {
            Stream resultStream = docStream;
            Exception exception = null;
            ThreadUtils.DoInSTAThread(() =>
            {
                try
                {
                    resultStream = docStream.InjectBarcodeLabels(new BarcodeLabelContent(textLabels, barcodeConfiguration), _dispatcher, _repository);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });
            if (exception != null)
            {
                throw exception;
            }

            return resultStream;
        }
    }
}
