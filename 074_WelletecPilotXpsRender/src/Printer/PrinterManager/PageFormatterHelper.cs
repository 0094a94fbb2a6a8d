/*
 * Chooses paper for a page. SelectPageMediaSize scores each media size the queue reports with
 * GetDeltaFitted and keeps the one with the least spare room. GetDimensions turns a ticket's media
 * size into a Size.
 */
using System;
using System.Windows;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PageFormatterHelper : IPageFormatterHelper
    {
        /// <summary>
        /// Tolerance, as a percent of the page's shorter side, by which paper may be smaller than
        /// the page and still count as fitting.
        /// </summary>
        private const int PERCENTAGE_ERROR = 2;

        public bool NeedPaperSizeAutoSelect { get; set; }

        public PrintCapabilities GetPrintCapabilities(PrintQueue printQueue)
        {
            return printQueue.GetPrintCapabilities();
        }

        /// <summary>
        /// The ticket's paper; a ticket without a whole media size leaves the page its own size.
        /// </summary>
        public Size GetDimensions(Size fixedPageSize, PrintTicket printTicket)
        {
            var mediaSize = printTicket.PageMediaSize;
            return mediaSize != null && mediaSize.Width.HasValue && mediaSize.Height.HasValue
                ? new Size(mediaSize.Width.Value, mediaSize.Height.Value)
                : fixedPageSize;
        }

        public PageMediaSize SelectPageMediaSize(IPrintQueue printQueue, Size size)
        {
            var printCapabilities = printQueue.GetPrintCapabilities();
            var pageMediaSize = printQueue.UserPrintTicket.PageMediaSize;
            // A negative value means nothing has fit yet. If no size fits, the user ticket's media
            // size is returned unchanged. Ties keep the earlier size because the comparison is
            // strict.
            var delta = -1.0;
            foreach (var format in printCapabilities)
            {
                if (format == null || !format.Width.HasValue || !format.Height.HasValue)
                    continue;

                var currentDelta = GetDeltaFitted(size, new Size(format.Width.Value, format.Height.Value), PERCENTAGE_ERROR);
                if (currentDelta < 0)
                    continue;

                if (currentDelta < delta || delta < 0)
                {
                    delta = currentDelta;
                    pageMediaSize = format;
                }
            }
            return pageMediaSize;
        }

        public static double GetDeltaFitted(Size sizeFixedPage, Size sizeContainer, int percentageError)
        {
            // Sides are compared short to short and long to long, so a portrait page fits a
            // landscape sheet. Example: page 100x200, paper 99x201, 2 percent gives slack 2;
            // 101>=100 and 203>=200, so the result is sqrt(1*3), about 1.73. Paper 97x300 gives
            // 99<100, so the result is -1.
            var minFixedPage = Math.Min(sizeFixedPage.Width, sizeFixedPage.Height);
            var maxFixedPage = Math.Max(sizeFixedPage.Width, sizeFixedPage.Height);
            var minContainer = Math.Min(sizeContainer.Width, sizeContainer.Height);
            var maxContainer = Math.Max(sizeContainer.Width, sizeContainer.Height);
            var errorDelta = minFixedPage * percentageError / 100.0;
            return minContainer + errorDelta >= minFixedPage && maxContainer + errorDelta >= maxFixedPage
                ? Math.Sqrt(Math.Abs(minContainer + errorDelta - minFixedPage) * Math.Abs(maxContainer + errorDelta - maxFixedPage))
                : -1;
        }
    }
}
