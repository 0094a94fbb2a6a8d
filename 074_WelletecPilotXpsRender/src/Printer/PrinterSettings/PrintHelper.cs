using System;
using System.IO;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterSettings
{
    /// <summary>
    /// Keeps the print ticket a printer was prepared with, so a printer picked again later (a saved
    /// rule, the next document of a batch) gets the same ticket.
    /// </summary>
    public class PrintHelper
    {
        /// <summary>
        /// Raised when the kept ticket changed.
        /// </summary>
        public event EventHandler ChangePrinterProperties;

        /// <summary>
        /// The XML of the kept print ticket, read from its start; null before a printer is prepared.
        /// </summary>
        public Stream UserPrintTicketStream
        {
            get
            {
                if (_userPrintTicket == null)
                    return null;
                return new MemoryStream(_userPrintTicket, false);
            }
        }

        private byte[] _userPrintTicket;

        /// <summary>
        /// Takes the printer's current user ticket as the one kept for it.
        /// </summary>
        public void PrintPrepare(PrintQueue printQueue)
        {
            var ticket = printQueue?.UserPrintTicket;
            if (ticket == null)
                return;
            using (var stream = ticket.GetXmlStream())
            {
                _userPrintTicket = stream.ToArray();
            }
            ChangePrinterProperties?.Invoke(this, EventArgs.Empty);
        }
    }
}
