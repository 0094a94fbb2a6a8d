/*
 * Wraps a print queue behind an interface. The two GetPrintCapabilities overloads share a name but
 * return different things: all media sizes, or the paper for one ticket.
 */
using System.Collections.Generic;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintQueue
    {
        IEnumerable<PageMediaSize> GetPrintCapabilities();
        IPaper GetPrintCapabilities(IPrintTicket printTicket);
        PrintTicket UserPrintTicket { get; }
    }
}
