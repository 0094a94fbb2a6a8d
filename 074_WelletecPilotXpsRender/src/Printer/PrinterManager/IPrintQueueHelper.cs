using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IPrintQueueHelper
    {
        /// <summary>
        /// Returns a ticket with the paper size swapped.
        /// </summary>
        IPrintTicket ReplacePaperSize(IPrintTicket printTicket, PageMediaSize pageSize);

        /// <summary>
        /// The ticket a page is printed with on the queue.
        /// </summary>
        IPrintTicket GetPrintTicket(IPrintQueue printQueue, IPrintTicket printTicket, bool needPaperSizeAutoSelect);
    }
}
