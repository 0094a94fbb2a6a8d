using System.IO;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// Reads the print ticket a job was prepared with. A settings object made without a queue
    /// keeps no ticket (a null or zero-length stream): the job then gets an empty ticket, so the
    /// printer's defaults apply.
    /// </summary>
    public static class ZeroPrintTicketFix
    {
        public static PrintTicket GetPrintTicket(Stream xmlPrintTicket)
        {
            if (xmlPrintTicket == null || xmlPrintTicket.Length == 0)
                return new PrintTicket();

            return new PrintTicket(xmlPrintTicket);
        }
    }
}
