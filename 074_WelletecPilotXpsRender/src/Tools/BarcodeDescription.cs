/*
 * Holds one barcode label as parsed by XpsTools.GetBarcode: the WPF TextBlock and Path, rotation,
 * scale, alignment and floating flag, plus the Path's canvas offsets and page range kept as raw
 * strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class BarcodeDescription
    {
        public TextBlock TextBlock { get; set; }
        public Path Barcode { get; set; }
        public double Angle { get; set; }
        public double Scale { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public bool IsFloating { get; set; }
        public string BarcodeOffsetX { get; set; }
        public string BarcodeOffsetY { get; set; }
        public string PageRange { get; set; }
    }
}
