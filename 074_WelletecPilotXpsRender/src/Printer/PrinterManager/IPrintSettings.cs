/*
 * Read-only print options. The nullable flags can hold a third, undetermined state besides true
 * and false.
 */
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintSettings
    {
        PageOrientation PageOrientation { get; }
        bool? NeedFitToPaper { get; }
        bool? NeedAutoRotateAndCenter { get; }
        bool? NeedAutoSelectPaperSource { get; }
    }
}
