/*
 * Writes barcode and text labels, and the non-floating graphic layers, into an XPS document
 * stream, then trims the document object's file list to match. Both public entry points first get
 * label content by loading it from the package with a label factory. They then share Inject, which
 * merges the labels on an STA thread and embeds the layers with XpsWriter. Files whose content
 * went into the stream are returned through injectedFiles and removed from _documentObject.Files,
 * so the document object is changed as a side effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Collections.ObjectModel;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Barcode;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Extensions;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class GraphicLayersInjector : IGraphicLayersInjector
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IBarcodeLabelsMerger _barcodeLabelsMerger;
        private readonly IModifierBase _modifier;
        private readonly IProjectionsRepository _repository;

        private readonly IDocumentObject _documentObject;

        public GraphicLayersInjector(IDocumentObject documentObject,IContextThreadDispatcher dispatcher, IBarcodeLabelsMerger barcodeLabelsMerger, IModifierBase modifier, IContextWrapper context)
        {
            _documentObject = documentObject;
            _dispatcher = dispatcher;
            _barcodeLabelsMerger = barcodeLabelsMerger;
            _modifier = modifier;
            _repository = context.GetRepository();
        }

        /// <summary>
        /// Non-XPS and sealed documents come back untouched, with an empty list of injected files.
        /// </summary>
        public Stream InjectToNewFile(IContextWrapper context, Stream documentStream, IList<GraphicLayerElement> graphicLayers, Welletec.Pilot.XpsRender.BarcodeLabels.BarcodeLabelContent barcodeAndTextLabels, out List<INFile> injectedFiles)
        {
            if (!_documentObject.Files.GetDisplayedFile().Name.IsXpsAlike())
            {
                injectedFiles = new List<INFile>();
                return documentStream;
            }

            if (_documentObject.DObject.IsSealed(documentStream))
            {
                injectedFiles = new List<INFile>();
                return documentStream;
            }

            // Labels supplied by the caller are used as given; otherwise they are loaded from the
            // stream.
            var barcodeLabelContent = barcodeAndTextLabels ?? GetBarcodeLabelsContent(new PilotBarcodeLabelsFactory(_documentObject, context, _dispatcher, context.GetRepository().AsBackend()), documentStream);
            // The link encodes the document id together with the current tick count, so each call
            // produces a different barcode value.
            string displayBarcode = Base64.EncodeDocumentLink(_documentObject.Id, DateTime.Now.Ticks);

            var defFactory = new PilotCreateBarcodeLabelsFactory(_documentObject.Type, _documentObject.DObject.Attributes, displayBarcode, barcodeLabelContent, _dispatcher, context);
            var defBarcodeLabelContent = GetBarcodeLabelsContent(defFactory, documentStream);

            // Keeps the text labels, values and attributes of the first content, but takes the
            // barcode description from the content built around the new display barcode.
            barcodeLabelContent = new BarcodeLabelContent(barcodeLabelContent.TextLabelsDescription, defBarcodeLabelContent.BarcodeDescription, barcodeLabelContent.Values, barcodeLabelContent.Attributes);

            return Inject(barcodeLabelContent, documentStream, graphicLayers, out injectedFiles);
        }

        /// <summary>
        /// Unlike InjectToNewFile, this makes no XPS-name or sealed check of its own; Inject still
        /// returns the stream unchanged when the document has no XPS file.
        /// </summary>
        public Stream InjectToCurrentFile(IBarcodeLabelsFactory barcodeAndTextLabelsFactory, Stream documentStream, IList<GraphicLayerElement> graphicLayers, out List<INFile> injectedFiles)
        {
            var barcodeLabelContent = GetBarcodeLabelsContent(barcodeAndTextLabelsFactory, documentStream);

            return Inject(barcodeLabelContent, documentStream, graphicLayers, out injectedFiles);
        }

        private Stream Inject(BarcodeLabelContent barcodeAndTextLabels, Stream documentStream, IList<GraphicLayerElement> graphicLayers, out List<INFile> injectedFiles)
        {
            var actualStream = documentStream;
            injectedFiles = new List<INFile>();

            if (_documentObject.GetXpsFile() == null)
            {
                return actualStream;
            }

            var injectableFiles = _documentObject.GetInjectableFiles().ToList();
            // Labels are merged only when the document has injectable files and the content has
            // something to inject. Those files are then reported as injected and dropped from
            // Files.
            if (injectableFiles.Any() && barcodeAndTextLabels.HasContentForInject)
            {
                actualStream = InjectBarcodeLabel(actualStream, _barcodeLabelsMerger, barcodeAndTextLabels);

                injectedFiles.AddRange(injectableFiles);
                var files = _documentObject.Files.Except(injectableFiles).ToList();
                _documentObject.Files = new ReadOnlyCollection<INFile>(files);
            }

            // Floating layers are left out, and the rest are embedded into the stream produced by
            // the label step. A file counts as injected when its name contains the ElementId or
            // ContentId of any embedded layer. For example, a file named after a layer's ContentId
            // is removed from Files and added to injectedFiles.
            if (graphicLayers.Any(l => !l.IsFloating))
            {
                var embedLayers = graphicLayers.Where(l => !l.IsFloating).ToList();
                actualStream = new XpsWriter(_dispatcher).InjectGraphicLayerElements(actualStream ?? documentStream, embedLayers);

                var filteredFiles = _documentObject.Files.Where(file => !embedLayers.Any(l => file.Name.Contains(l.ElementId.ToString()) || file.Name.Contains(l.ContentId.ToString()))).ToList();
                injectedFiles.AddRange(_documentObject.Files.Where(file => !filteredFiles.Contains(file)));
                _documentObject.Files = new ReadOnlyCollection<INFile>(filteredFiles);
            }

            return actualStream;
        }

        /// <summary>
        /// Opens the stream as a read-only package only while the loader reads the labels from it.
        /// </summary>
        private BarcodeLabelContent GetBarcodeLabelsContent(IBarcodeLabelsFactory barcodeLabelsFactory, Stream documentStream)
        {
            var labelLoader = new BarcodeLabelLoader(barcodeLabelsFactory);
            using (Package package = Package.Open(documentStream, FileMode.Open, FileAccess.Read))
            {
                return labelLoader.Load(false, package);
            }
        }

        /// <summary>
        /// The merge runs on a separate STA thread. An exception thrown there is captured and
        /// rethrown on the calling thread, and a null result is turned into an exception, so this
        /// method never returns null.
        /// </summary>
        private Stream InjectBarcodeLabel(Stream stream, IBarcodeLabelsMerger merger, BarcodeLabelContent barcodeAndTextLabels)
        {
            Stream res = null;
            Exception ex = null;
            ThreadUtils.DoInSTAThread(() =>
            {
                try
                {
                    var textLabels = barcodeAndTextLabels.TextLabelsDescription;
                    string barcode = barcodeAndTextLabels.BarcodeDescription;
                    res = merger.Merge(stream, 
                        XpsWriter.GetConstantTextLabel(BarcodeLabelsDrawer.TextLabelListToString(textLabels)), 
                        XpsWriter.GetConstantBarcode(barcode),
                        barcodeAndTextLabels.Values,
                        barcodeAndTextLabels.Attributes,
                        _repository);
                }
                catch (Exception e)
                {
                    ex = e;
                    res = null;
                }
            });

            if (ex != null)
            {
                throw ex;
            }
            if (res == null)
            {
                throw new Exception("Cannot merge barcode and text labels");
            }

            return res;
        }
    }
}
