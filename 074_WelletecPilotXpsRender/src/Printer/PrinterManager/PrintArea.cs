/*
 * Printable area given as an extent and an origin, taken either from a printer's PageImageableArea
 * or from a page size and a blind-area point.
 */
using System.Printing;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
  public class PrintArea : IPrintArea
  {
    public PrintArea(PageImageableArea printArea)
    {
      ExtentWidth = printArea.ExtentWidth;
      ExtentHeight = printArea.ExtentHeight;
      OriginWidth = printArea.OriginWidth;
      OriginHeight = printArea.OriginHeight;
    }

    public PrintArea(Size pageSize, Point blindArea)
    {
      ExtentWidth = pageSize.Width;
      ExtentHeight = pageSize.Height;
      OriginWidth = blindArea.X;
      OriginHeight = blindArea.Y;
    }

    /// <summary>
    /// Shrinks the extent by the offset on both sides and moves the origin inward, e.g. width 800
    /// and origin 10 with offset 20 give width 760 and origin 30. Repeated calls add up.
    /// </summary>
    public void SetPrinterOffset(double offsetX, double offsetY)
    {
      ExtentWidth = ExtentWidth - 2 * offsetX;
      ExtentHeight = ExtentHeight - 2 * offsetY;
      OriginWidth = OriginWidth + offsetX;
      OriginHeight = OriginHeight + offsetY;
    }

    public double ExtentWidth { get; private set; }

    public double ExtentHeight { get; private set; }

    public double OriginWidth { get; private set; }

    public double OriginHeight { get; private set; }
  }
}
