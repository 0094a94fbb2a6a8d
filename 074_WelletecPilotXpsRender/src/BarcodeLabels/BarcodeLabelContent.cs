/*
 * Pairs a label's text-label list and barcode description string with the values and attributes
 * used to fill them. Its flags serialize the text labels through BarcodeLabelsDrawer and pass
 * them, or the barcode string, to XpsWriter helpers. They are recomputed on every read, so they
 * follow later property changes.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public class BarcodeLabelContent: IBarcodeLabelContent
    {
        /// <summary>
        /// Null values or attributes become empty collections, so readers need no null checks right
        /// after construction.
        /// </summary>
        public BarcodeLabelContent(TextLabelList textLabels, string barcode, Dictionary<string, object> values = null, List<INAttribute> attributes = null)
        {
            TextLabelsDescription = textLabels;
            BarcodeDescription = barcode;
            Values = values ?? new Dictionary<string, object>();
            Attributes = attributes ?? new List<INAttribute>();
        }

        public BarcodeLabelContent(string textLabels, string barcode)
            : this(new TextLabelList(textLabels), barcode)
        {
            
        }

        public BarcodeLabelContent(string textLabels, string barcode, Dictionary<string, object> values,
            List<INAttribute> attributes)
            : this(new TextLabelList(textLabels), barcode, values, attributes)
        {
        }

        public TextLabelList TextLabelsDescription { get; set; }
        public string BarcodeDescription { get; set; }
        public Dictionary<string, object> Values { get; private set; }
        public List<INAttribute> Attributes { get; private set; } 

        public bool HasContent
        {
            // True when either the serialized text labels or the barcode string is non-empty;
            // their content is not checked.
            get { return !string.IsNullOrEmpty(BarcodeLabelsDrawer.TextLabelListToString(TextLabelsDescription)) || !string.IsNullOrEmpty(BarcodeDescription); }
        }

        public bool HasContentForInject
        {
            // Only what XpsWriter.GetConstantTextLabel and GetConstantBarcode return from those
            // same strings counts here.
            get { return !string.IsNullOrEmpty(XpsWriter.GetConstantTextLabel(BarcodeLabelsDrawer.TextLabelListToString(TextLabelsDescription))) || !string.IsNullOrEmpty(XpsWriter.GetConstantBarcode(BarcodeDescription)); }
        }

        public bool HasFloatingBarcode
        {
            get { return !string.IsNullOrEmpty(XpsWriter.GetFloatingBarcode(BarcodeDescription)); }
        }

        public bool HasFloatingTextLabels
        {
            get { return !string.IsNullOrEmpty(XpsWriter.GetFloatingTextLabel(BarcodeLabelsDrawer.TextLabelListToString(TextLabelsDescription))); }
        }

        /// <summary>
        /// Replaces both collections as given; unlike the constructor, a null is stored as is.
        /// </summary>
        public void SetAttributesValues(Dictionary<string, object> values, List<Welletec.Pilot.DataClasses.INAttribute> attributesNames)
        {
            Values = values;
            Attributes = attributesNames;
        }
    }
}
