/*
 * Internal steps for importing an XPS document. One method returns a document info with barcode
 * and text labels built from visible attributes, using an XPS writer and barcode creator. Another
 * extracts a document and hands back, through out lists, annotations, graphic layer elements and
 * signature requests named as deleted. The remaining methods add such lists to an object:
 * annotations through a modifier and repository, and graphic elements and requests through a
 * change builder. AddGraphicElementsToObject returns a list of graphic layer elements.
 */
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.DocumentImport
{
    internal interface IXpsImporter
    {
        IDocumentInfo GetDocumentWithBarcodeAndTextLabels(IDocumentInfo documentInfo, IDocumentVisibleAttributes documentAttributes, IXpsWriter xpsWriter, IBarCodeCreator barCodeCreator);
        IDocumentInfo ExtractDocument(IDocumentInfo documentInfo, out IList<DAnnotation> deletedFromFileAnnotations, out IList<GraphicLayerElement> deletedGraphicLayerElements, out IList<DSignatureRequest> deletedRequests);
        void AddAnnotationsToObject(IList<DAnnotation> annotations, IModifier modifier, IProjectionsRepository repository, INObject document);
        IList<GraphicLayerElement> AddGraphicElementsToObject(IList<GraphicLayerElement> deletedGraphiclayersElements, IObjectChangeBuilder builder, IFileStorage fileStorage);
        void AddRequestsToObject(IList<DSignatureRequest> deletedRequests, IObjectChangeBuilder builder);
    }
}
