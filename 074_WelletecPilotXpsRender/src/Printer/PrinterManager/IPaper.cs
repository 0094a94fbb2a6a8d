/*
 * Sheet geometry given as origin and extent in both directions, convertible to a media Size.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPaper
    {
        double OriginWidth { get; }
        double OriginHeight { get; }
        double ExtentWidth { get; }
        double ExtentHeight { get; }
        Size ToMediaSize();
    }
}
