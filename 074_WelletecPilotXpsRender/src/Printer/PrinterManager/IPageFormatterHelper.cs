/*
 * Picks a paper media size from a print queue to suit a given page size.
 */
using System.Printing;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public partial interface IPageFormatterHelper
    {
        PageMediaSize SelectPageMediaSize(IPrintQueue printQueue, Size size);
    }
}
