/*
 * Decorator that scales the page uniformly to fit the printable area and keeps every other value
 * from the wrapped layout.
 */
using System;
using System.Windows;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PrintFormatFitToPage : AbstractFormat
    {
        public PrintFormatFitToPage(AbstractFormat abstractFormat)
            : base(abstractFormat)
        {
        }

        public override AbstractFormat Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket)
        {
            var f = _component.Apply(printQueue, fixedPageSize, printTicket);
            Copy(f);

            // The smaller ratio wins: page 800x1100 into 600x800 gives min(0.75, 0.727) = 0.727.
            Scale = Math.Min(ImageWidth / Width, ImageHeight / Height);

            return this;
        }
    }
}
