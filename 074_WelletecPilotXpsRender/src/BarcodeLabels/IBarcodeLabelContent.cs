/*
 * Holds text-label and barcode descriptions together with attribute values and definitions, which
 * SetAttributesValues supplies. Flags report whether there is content, whether there is content to
 * inject, and whether the barcode or the labels are floating.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelContent
    {
        TextLabelList TextLabelsDescription { get; }
        string BarcodeDescription { get; }
        Dictionary<string, object> Values { get; } 
        List<INAttribute> Attributes { get; }
        bool HasContent { get; }
        bool HasContentForInject { get; }
        
        bool HasFloatingBarcode { get; }
        bool HasFloatingTextLabels { get; }

        void SetAttributesValues(Dictionary<string, object> values, List<INAttribute> attributes);
    }
}
