/*
 * Holds a printable area as an origin and an extent, filled either from a System.Printing
 * PageImageableArea or from four given values. ToMediaSize returns only the extent, so the origin
 * offsets are not part of that size.
 */
using System.Printing;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class Paper : IPaper
    {
        public Paper(PageImageableArea pageImagibleArea)
        {
            ExtentWidth = pageImagibleArea.ExtentWidth;
            ExtentHeight = pageImagibleArea.ExtentHeight;
            OriginWidth = pageImagibleArea.OriginWidth;
            OriginHeight = pageImagibleArea.OriginHeight;
        }

        /// <summary>
        /// Arguments come in extent-then-origin order, unlike the property declarations below.
        /// </summary>
        public Paper(double extentWidth, double extentHeight, double originWidth, double originHeight)
        {
            ExtentWidth = extentWidth;
            ExtentHeight = extentHeight;
            OriginWidth = originWidth;
            OriginHeight = originHeight;
        }

        public double OriginWidth { get; private set; }
        public double OriginHeight { get; private set; }
        public double ExtentWidth { get; private set; }
        public double ExtentHeight { get; private set; }

        public Size ToMediaSize()
        {
            return new Size(ExtentWidth, ExtentHeight);
        }
    }
}
