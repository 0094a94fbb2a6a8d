/*
 * Internal drawing contract: removes label and barcode adorners, takes a modifier, and draws a
 * barcode from a string description and labels from a description plus attribute values. It also
 * has a close hook.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    internal interface IBarcodeLabelsDrawer
    {
        void RemoveLabelAdorners();
        void RemoveBarcodeAdorner();
        void SetModifier(IBarcodeLabelsModifier barcodeLabelsModifier);
        string DrawBarcodeFromDescription( string barcode);
        TextLabelList DrawLabelsFromDescription(TextLabelList textLabelsDescription, Dictionary<string, object> values, List<INAttribute> attributes);
        void OnClosed();
    }
}
