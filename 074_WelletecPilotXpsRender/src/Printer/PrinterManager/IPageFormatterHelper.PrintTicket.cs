/*
 * Queries the base format needs: printer capabilities, the printable size for a ticket, and
 * whether paper auto-select applies.
 */
using System.Windows;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public partial interface IPageFormatterHelper 
    {
        PrintCapabilities GetPrintCapabilities(PrintQueue printQueue);
        Size GetDimensions(Size fixedPageSize, PrintTicket printTicket);
        bool NeedPaperSizeAutoSelect { get; }
    }
}
