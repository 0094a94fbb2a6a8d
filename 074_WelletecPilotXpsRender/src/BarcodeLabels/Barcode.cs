/*
 * Mutable value type describing barcode placement, with offsets, height and scale held as strings.
 * A default instance has null strings, false flags, a zero angle, Left and Top alignment, and a
 * null page range.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public struct Barcode
    {
        public string  OffsetX;
        public string  OffsetY;
        public string   Height;
        public string   Scale;
        public bool   ShowText;
        public bool TextOnly;
        public double Angle;
        public HorizontalAlignment HorizontalAlignment;
        public VerticalAlignment VerticalAlignment;
        public bool IsFloating;
        public string PageRange;
    }
}
