/*
 * Wraps a System.Printing PrintTicket behind IPrintTicket. The orientation and media size setters
 * write into the wrapped ticket itself.
 */
using System.IO;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class DPrintTicket : IPrintTicket
    {
        public PrintTicket PrintTicket { get; private set; }
        public DPrintTicket(PrintTicket printTicket)
        {
            PrintTicket = printTicket;
        }

        /// <summary>
        /// Takes the other wrapper's ticket object by reference, so both wrappers then read and
        /// change the same ticket.
        /// </summary>
        public void SetPrintTicket(IPrintTicket printTicket)
        {
            PrintTicket = printTicket.PrintTicket;
        }

        public PageOrientation? PageOrientation
        {
            get { return PrintTicket.PageOrientation; }
            set { PrintTicket.PageOrientation = value; }
        }

        public PageMediaSize PageMediaSize
        {
            get { return PrintTicket.PageMediaSize; }
            set { PrintTicket.PageMediaSize = value; }
        }

        public MemoryStream GetXmlStream()
        {
            return PrintTicket.GetXmlStream();
        }
    }
}
