using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// The barcode description a document's labels carry: the type's barcode configuration drawn for
    /// the document link (as the older BarcodeLabelsXpsWriter wrote it).
    /// </summary>
    public partial class XpsWriter
    {
        /// <summary>
        /// A Barcode element keeping the placement settings around the barcode's markup and, when
        /// configured, the link as text; null without a configuration.
        /// </summary>
        public static string GetBarcode(XElement barcodeConfiguration, string encodedDocumentLink)
        {
            if (barcodeConfiguration == null)
                return null;

            var barcode = barcodeConfiguration.ToBarCode();
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("<Barcode Angle = \"{0}\" Scale = \"{1}\" HorizontalAlignment = \"{2}\" VerticalAlignment = \"{3}\" Floating = \"{4}\">",
                                       barcode.Angle, barcode.Scale, barcode.HorizontalAlignment, barcode.VerticalAlignment, barcode.IsFloating);

            if (!barcode.TextOnly)
            {
                stringBuilder.Append(BarcodeCreator.GetBarcodeDescription(encodedDocumentLink, barcode.Height, barcode.OffsetX, barcode.OffsetY));
            }
            if (barcode.ShowText)
            {
                var textBlock = new TextBlock { Text = encodedDocumentLink, FontFamily = new FontFamily("Arial") };
                if (!barcode.OffsetX.Equals("0"))
                    Canvas.SetLeft(textBlock, Double.Parse(barcode.OffsetX, CultureInfo.InvariantCulture));
                if (!barcode.OffsetY.Equals("0"))
                    Canvas.SetTop(textBlock, Double.Parse(barcode.OffsetY, CultureInfo.InvariantCulture));

                // The presentation namespace is dropped so that the fragment takes the page's.
                var xamlText = XamlWriter.Save(textBlock).Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "").Trim();
                stringBuilder.Append(xamlText);
            }
            stringBuilder.Append("</Barcode>");
            return stringBuilder.ToString();
        }
    }
}
