/*
 * Printable region described by origin and extent, which SetPrinterOffset can shift by a printer
 * offset.
 */
namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintArea
    {
        double ExtentWidth { get; }
        double ExtentHeight { get; }
        double OriginWidth { get; }
        double OriginHeight { get; }

        void SetPrinterOffset(double offsetX, double offsetY);
    }
}
