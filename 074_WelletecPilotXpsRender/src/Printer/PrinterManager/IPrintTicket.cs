/*
 * Wraps a print ticket: a nullable orientation that can stay unset, the media size, the ticket as
 * an XML memory stream, and copying from another ticket.
 */
using System.IO;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintTicket
    {
        PageOrientation? PageOrientation { get; set; }
        PageMediaSize PageMediaSize { get; set; }
        MemoryStream GetXmlStream();

        PrintTicket PrintTicket { get; }
        void SetPrintTicket(IPrintTicket printTicket);
    }
}
