/*
 * Holds barcode and text label descriptions as separate strings to set and read, plus the barcode
 * label content they go with.
 */
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IBarcodeLabels
    {
        void SetBarcodeDescription(string description);
        void SetTextLabelsDescription(string description);
        string GetBarcodeDescription();
        string GetTextlabelsDescription();
        BarcodeLabelContent BarcodeLabelContent { get; }
    }
}
