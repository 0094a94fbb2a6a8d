/*
 * Exception carrying a message about a failure while preparing pages for printing.
 */
using System;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PrintingException : Exception
    {
        public PrintingException(string message) : base(message)
        { }
    }
}
