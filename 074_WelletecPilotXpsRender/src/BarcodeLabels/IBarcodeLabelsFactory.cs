/*
 * Hands out the importer and the modifier for barcode labels.
 */
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelsFactory
    {
        IBarcodeLabelImporter GetImporter();
        IBarcodeLabelsModifier GetModifier();
    }
}
