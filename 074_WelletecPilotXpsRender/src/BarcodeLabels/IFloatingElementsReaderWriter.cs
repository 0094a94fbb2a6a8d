/*
 * Writes labels, barcodes and graphic-layer elements to an output stream, and reads the label and
 * barcode strings back from an XPS package.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IFloatingElementsReaderWriter
    {
        /// <summary>
        /// The label and barcode writers share one parameter shape: the text, attribute values by
        /// name, the object type and a projections repository.
        /// </summary>
        void WriteLabel(Stream outStream, string label, Dictionary<string, object> attributes, INType objectType,
            IProjectionsRepository repository);
        void WriteBarcode(Stream outStream, string barcode, Dictionary<string, object> attributes, INType objectType,
            IProjectionsRepository repository);
        /// <summary>
        /// Graphic-layer elements need no attributes or repository, only the list of elements.
        /// </summary>
        void WriteGraphicLayer(Stream outStream, IList<GraphicLayerElement> floatingGraphicElements);

        string ReadLabel(Package package);
        string ReadBarcode(Package package);
    }
}
