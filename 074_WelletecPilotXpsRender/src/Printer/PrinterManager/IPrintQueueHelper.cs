using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintQueueHelper
    {
        /// <summary>
        /// Returns a ticket with the paper size swapped.
        /// </summary>
        IPrintTicket ReplacePaperSize(IPrintTicket printTicket, PageMediaSize pageSize);
    }
}
