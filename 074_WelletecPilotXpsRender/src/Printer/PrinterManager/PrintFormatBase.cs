/*
 * Works out where and how large a fixed page is drawn on a printed sheet, leaving the results in
 * public fields. Apply works on a clone of the incoming ticket and can let the helper pick a media
 * size matching the page. It takes that media size as PrintPageSize and as the first image area.
 * When a print queue is given, it narrows the image area to the printer's imageable area minus
 * user indents and moves UpperLeftPoint to that area's origin. Preview mode then overrides scale
 * and origin with fixed values. Derived classes call this base Apply first and build on its
 * fields.
 */
using System.Printing;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PrintFormatBase
    {
        private readonly IPageFormatterHelper _mPageFormatterHelper;
        private readonly bool _isAutoSelectNeeded;
        private IPrintTicket _printTicket;

        protected double _width;
        protected double _height;

        public RotateTransform RotateTransform;
        public Size PrintPageSize;
        public Point UpperLeftPoint;
        public double ImageWidth;
        public double ImageHeight;

        public double Scale;
        public bool IsPreview;


        public PrintFormatBase(IPageFormatterHelper pageFormatterHelper, bool isAutoSelectNeeded)
        {
            _mPageFormatterHelper = pageFormatterHelper;
            _isAutoSelectNeeded = isAutoSelectNeeded;
            // Scale starts at 1 and UpperLeftPoint at (0,0); these are the results when no queue
            // is given and preview is off.
            Scale = 1;
            UpperLeftPoint = new Point();
        }

        public virtual PrintFormatBase Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket inputPrintTicket)
        {
            // The incoming ticket is kept for GetPrintTicketClone, while all media-size changes
            // below go to the cloned ticket.
            _printTicket = inputPrintTicket;
            var printTicket = new DPrintTicket(inputPrintTicket.PrintTicket.Clone());
            _width = fixedPageSize.Width;
            _height = fixedPageSize.Height;
            PrintPageSize = GetPageSize(printQueue, fixedPageSize, printTicket);
            ImageWidth = PrintPageSize.Width;
            ImageHeight = PrintPageSize.Height;
            // In preview with a landscape ticket, the clone's media size gets width and height
            // swapped before the printer capabilities are queried.
            if (IsPreview && printTicket.IsLandscape)
            {
                printTicket.PageMediaSize = new PageMediaSize(ImageHeight, ImageWidth);
            }

            if (printQueue != null)
            {
                ComputeUpperLeftPoint(printQueue, printTicket);
            }
            // Preview replaces whatever scale and origin were computed above, including the
            // capability-based origin.
            if (IsPreview)
            {
                Scale = 1.034;
                UpperLeftPoint = new Point(2, 2);
            }
            return this;
        }

        private void ComputeUpperLeftPoint(IPrintQueue printQueue, DPrintTicket printTicket)
        {
            IPageImageableArea pageImageableArea = printQueue.GetPrintCapabilities(printTicket);
            // Two capability results are compared: the second one's extent is used when the first
            // area's extent exceeds the second's origin in both directions. Otherwise the first
            // area's extent is used, or in preview the second area's origin values.
            IPageImageableArea pageImageableAreaForShrink = printQueue.GetPrintCapabilitiesForSmall(printTicket);
            var indentPoint = new Point(PrinterUserSettings.IndentX, PrinterUserSettings.IndentY);

            Size extentSize;
            if ((pageImageableArea.ExtentHeight > pageImageableAreaForShrink.OriginHeight)
                && (pageImageableArea.ExtentWidth > pageImageableAreaForShrink.OriginWidth))
                extentSize = new Size(pageImageableAreaForShrink.ExtentWidth, pageImageableAreaForShrink.ExtentHeight);
            else
            {
                extentSize = new Size(pageImageableArea.ExtentWidth, pageImageableArea.ExtentHeight);
                if (IsPreview)
                    extentSize = new Size(pageImageableAreaForShrink.OriginWidth,
                                          pageImageableAreaForShrink.OriginHeight);
            }


            // Indents are subtracted on both sides. An 800x1000 extent with indents 20 and 30
            // gives an 760x940 image, and an origin of (10,10) becomes UpperLeftPoint (30,40).
            ImageWidth = extentSize.Width - indentPoint.X * 2;
            ImageHeight = extentSize.Height - indentPoint.Y * 2;
            UpperLeftPoint = new Point(pageImageableArea.OriginWidth + indentPoint.X,
                                       pageImageableArea.OriginHeight + indentPoint.Y);
        }

        private Size GetPageSize(IPrintQueue printQueue, Size fixedPageSize, DPrintTicket printTicket)
        {
            if (_isAutoSelectNeeded)
            {
                // With auto-select on, the helper's media size for the fixed page replaces the
                // clone's before the size is read below.
                printTicket.PageMediaSize = _mPageFormatterHelper.SelectPageMediaSize(printQueue,
                                                                                      new Size(fixedPageSize.Width,
                                                                                               fixedPageSize.Height));
            }

            // If either media dimension is missing, the fixed page's own size is used instead.
            if ((printTicket.PageMediaSize.Height != null) && (printTicket.PageMediaSize.Width != null))
            {
                return new Size(printTicket.PageMediaSize.Width.Value, printTicket.PageMediaSize.Height.Value);
            }

            return new Size(fixedPageSize.Width, fixedPageSize.Height);
        }


        public PrintTicket GetPrintTicketClone()
        {
            // This needs Apply to have run, because _printTicket is only set there.
            return _printTicket.PrintTicket.Clone();
        }
    }
}
