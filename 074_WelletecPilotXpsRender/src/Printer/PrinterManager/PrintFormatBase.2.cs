/*
 * Innermost layout step. It gets the effective print ticket from the queue helper and asks the
 * formatter helper for the printable size. It then fills the shared fields with an unscaled,
 * unrotated layout that decorators refine.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PrintFormatBase : AbstractFormat
    {
        private readonly IPageFormatterHelper _pageFormatterHelper;
        private readonly IPrintQueueHelper _printQueueHelper;
        private readonly bool? _isAutoSelectNeeded;

        /// <summary>
        /// Both helpers are required; a null throws ArgumentNullException here instead of failing
        /// later in Apply.
        /// </summary>
        public PrintFormatBase(IPageFormatterHelper pageFormatterHelper, IPrintQueueHelper printQueueHelper, bool? isAutoSelectNeeded)
        {
            if (pageFormatterHelper == null)
                throw new ArgumentNullException("pageFormatterHelper");
            if (printQueueHelper == null)
                throw new ArgumentNullException("printQueueHelper");
            _pageFormatterHelper = pageFormatterHelper;
            _printQueueHelper = printQueueHelper;
            _isAutoSelectNeeded = isAutoSelectNeeded;
        }

        public override AbstractFormat Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket)
        {
            _printTicket = _printQueueHelper.GetPrintTicket(printQueue, printTicket, _pageFormatterHelper.NeedPaperSizeAutoSelect);
            // A clone is passed so the helper cannot alter the stored ticket.
            Size printPageSize = _pageFormatterHelper.GetDimensions(fixedPageSize, GetPrintTicketClone());
            // Width and Height keep the source page size, while the Image values hold the
            // printable area; decorators derive Scale from their ratio.
            Width = fixedPageSize.Width;
            Height = fixedPageSize.Height;
            PrintPageSize = printPageSize;
            ImageWidth = printPageSize.Width;
            ImageHeight = printPageSize.Height;
            // An angle-0 rotation and Scale 1 act as identity defaults.
            RotateTransform = new RotateTransform();
            Scale = 1;
            return this;
        }
    }
}
