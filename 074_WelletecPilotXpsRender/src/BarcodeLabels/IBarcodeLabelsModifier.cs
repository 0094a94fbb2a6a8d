/*
 * Saves labels and the barcode separately or moves both together, with events for change and move;
 * Apply takes its builder as object.
 */
using System;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelsModifier
    {
        event EventHandler BarcodeLabelsChanged;
        event EventHandler BarcodeLabelsMoved;
        void Apply(object builder);

        void SaveLabels(TextLabelList textLabelList);
        void SaveBarcode(string barcodeTextDescription);

        void MoveBarcodeLabel(TextLabelList textLabelsDescription, string barcodeTextDescription);
    }
}
