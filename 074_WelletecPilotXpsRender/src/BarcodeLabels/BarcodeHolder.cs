/*
 * Plain data holders: BarcodeHolder groups BarcodeOnPage entries with one shared horizontal and
 * vertical alignment and an angle, and each BarcodeOnPage carries a definition, a URI, a stream
 * and a page number.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public class BarcodeHolder
    {
        public List<BarcodeOnPage> Barcodes { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double Angle { get; set; }
    }

    public class BarcodeOnPage
    {
        public string Definition { get; set; }
        public System.Uri Uri { get; set; }
        public Stream Stream { get; set; }
        public int Page { get; set; }
    }
}
