/*
 * Packages one document type's label settings: an optional barcode XML element and a list of text
 * labels, which are kept as a serialized string rather than as the list itself. Readers get fresh
 * objects on each access, a copied barcode element or a list rebuilt from the string, so callers
 * can change them without touching the stored settings.
 */
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class XpsLabelsConfiguration
    {
        private readonly XElement _barcode;

        public XElement Barcode
        {
            get
            {
                if (!HasBarcode)
                    return null;
                // The XElement copy constructor deep-copies the element, so changes by the caller
                // never reach the shared _barcode.
                return new XElement(_barcode);
            }
        }

        public TextLabelList TextLabels
        {
            get
            {
                if (!HasTextLabels)
                    return new TextLabelList();
                // Each access parses the stored string again, so every caller gets its own list
                // instance.
                return new TextLabelList(TextLabelsConfiguration);
            }
        }

        public string BarcodeConfiguration
        {
            get { return _barcode?.ToString(); }
        }

        public string TextLabelsConfiguration { get; }
        
        public bool HasBarcode => _barcode != null;

        public bool HasTextLabels => !string.IsNullOrEmpty(TextLabelsConfiguration);

        public XpsLabelsConfiguration(XElement barcode, TextLabelList textLabels)
        {
            _barcode = barcode;
            // An empty list is stored as null rather than as a serialized empty list, which makes
            // HasTextLabels false.
            TextLabelsConfiguration = 
                textLabels.Any() ? BarcodeLabelsDrawer.TextLabelListToString(textLabels) : null;
        }
    }
}
