/*
 * Exposes the concrete BarcodeLabelContent, not the IBarcodeLabelContent interface.
 */
namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelsHolder
    {
        BarcodeLabelContent BarcodeLabelsContent { get; }
    }
}
