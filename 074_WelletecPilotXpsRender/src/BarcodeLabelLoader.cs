/*
 * Imports barcode and text-label data through an importer taken from the injected factory,
 * optionally narrows both to their floating items with the XpsWriter helpers, and wraps them with
 * the imported values and attributes in a BarcodeLabelContent.
 */
using System.IO.Packaging;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.XpsRender
{
    public class BarcodeLabelLoader
    {
        private readonly IBarcodeLabelsFactory _barcodeLabelsFactory;

        public BarcodeLabelLoader(IBarcodeLabelsFactory barcodeLabelsFactory)
        {
            _barcodeLabelsFactory = barcodeLabelsFactory;
        }

        public BarcodeLabelContent Load(bool floatingOnly, Package package = null)
        {
            var importer = _barcodeLabelsFactory.GetImporter();
            var result = importer.Load(package);

            // With floatingOnly false, the text labels and barcode pass through unchanged.
            var labels = new TextLabelList(floatingOnly
                ? XpsWriter.GetFloatingTextLabel(result.TextLabels)
                : result.TextLabels);
            var barcode = floatingOnly
                ? XpsWriter.GetFloatingBarcode(result.Barcode)
                : result.Barcode;

            return new BarcodeLabelContent(labels, barcode, result.Values, result.Attributes);
        }
    }
}
