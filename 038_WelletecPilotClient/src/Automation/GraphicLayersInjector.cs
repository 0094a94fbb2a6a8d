/*
 * Builds the document stream a caller gets for an XPS document object by writing barcode labels
 * and non-floating graphic layers into it, and trims the object's file list to match. Barcode
 * content is loaded first and, if there is any, injected through the signature manager. Graphic
 * layers are then written by XpsWriter on top of that result. Inject reassigns
 * currentObject.Files, so the object's file list changes as a side effect.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Automation
{
    interface IGraphicLayersInjector
    {
        Stream Inject(IXpsDocumentObject currentObject, Stream documentStream);
    }

    class GraphicLayersInjector : IGraphicLayersInjector
    {
        private readonly IFileContext _fileContext;
        private readonly IContextThreadDispatcher _dispatcher;

        private readonly IBarcodeLabelsMerger _barcodeLabelsMerger;

        public GraphicLayersInjector(IFileContext fileContext, IContextThreadDispatcher dispatcher, IBarcodeLabelsMerger barcodeLabelsMerger)
        {
            _fileContext = fileContext;
            _dispatcher = dispatcher;
            _barcodeLabelsMerger = barcodeLabelsMerger;
        }

        public Stream Inject(IXpsDocumentObject currentObject, Stream documentStream)
        {
            var result = documentStream;

            var type = currentObject.Type;
            var attributes = currentObject.DObject.Attributes;
            // The link combines the object id with the current time in ticks, so two calls for the
            // same object produce different links.
            var documentLink = Barcode.Base64.EncodeDocumentLink(currentObject.Id, System.DateTime.Now.Ticks);
            var barcodeFactory = new PilotCreateBarcodeLabelsFactory(type, attributes, documentLink);
            var barcodeLabelsContent = GetBarcodeLabelsContent(barcodeFactory.GetImporter());

            // Graphic layers load whether or not barcode content exists, and both injections apply
            // to one stream.
            var graphicResult = new PilotGraphicLayerImporter(currentObject, _fileContext.GetFileLoadOperationFactory(), _dispatcher).Load();
            var graphicLayerElements = graphicResult.GraphicLayerElements;
            if (barcodeLabelsContent.HasContentForInject)
            {
                result = XpsSignatureManager.InjectBarcodeLabel(result, barcodeLabelsContent, _barcodeLabelsMerger);

                // Barcode files are dropped from the list only when the description yields a
                // non-empty constant barcode.
                if (!string.IsNullOrEmpty(XpsWriter.GetConstantBarcode(barcodeLabelsContent.BarcodeDescription)))
                {
                    var newFiles =
                        currentObject.Files.Where(file => !FileExtensionHelper.IsBarcodeFile(file.Name)).ToList();
                    currentObject.Files = new ReadOnlyCollection<INFile>(newFiles);
                }
            }
            // Floating layers are neither embedded nor removed from the file list.
            if (graphicLayerElements.Any(l => !l.IsFloating))
            {
                var embedLayers = graphicLayerElements.Where(l => !l.IsFloating).ToList();
                // If the barcode step returned null, the layers go into the original stream.
                result = new XpsWriter(_dispatcher).InjectGraphicLayerElements(result ?? documentStream, embedLayers);

                // A file is removed when its name contains the element id or content id of any
                // embedded layer.
                var newFiles = currentObject.Files.Where(file => !embedLayers.Any(l => file.Name.Contains(l.ElementId.ToString()) || file.Name.Contains(l.ContentId.ToString()))).ToList();
                currentObject.Files = new ReadOnlyCollection<INFile>(newFiles);
            }

            // When nothing is injected, this is the same stream that was passed in.
            return result;
        }

        private BarcodeLabelContent GetBarcodeLabelsContent(IBarcodeLabelImporter barcodeImporter)
        {
            var barcodeLabelsEventArgs = barcodeImporter.Load();
            // A failed load surfaces as the exception carried on the result and is rethrown, so no
            // partial content is returned.
            if (barcodeLabelsEventArgs.Exception != null)
            {
                throw barcodeLabelsEventArgs.Exception;
            }

            // The cast throws InvalidCastException if Values holds anything other than a
            // Dictionary<string, object>.
            return new BarcodeLabelContent(barcodeLabelsEventArgs.TextLabels, barcodeLabelsEventArgs.Barcode,
                (Dictionary<string, object>)barcodeLabelsEventArgs.Values, barcodeLabelsEventArgs.AttributeNames);
        }
    }
}
