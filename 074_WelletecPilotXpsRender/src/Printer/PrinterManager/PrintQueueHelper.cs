using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    /// <summary>
    /// Gives a copy of a page's ticket on other paper; the ticket it was made from is left as it
    /// was.
    /// </summary>
    public class PrintQueueHelper : IPrintQueueHelper
    {
        public IPrintTicket ReplacePaperSize(IPrintTicket printTicket, PageMediaSize pageSize)
        {
            var result = new DPrintTicket(printTicket.PrintTicket.Clone());
            result.PageMediaSize = pageSize;
            return result;
        }

        /// <summary>
        /// The given ticket; with paper size auto-select, a copy on the queue's own paper.
        /// </summary>
        public IPrintTicket GetPrintTicket(IPrintQueue printQueue, IPrintTicket printTicket, bool needPaperSizeAutoSelect)
        {
            return needPaperSizeAutoSelect ? ReplacePaperSize(printTicket, printQueue.UserPrintTicket.PageMediaSize) : printTicket;
        }
    }
}
