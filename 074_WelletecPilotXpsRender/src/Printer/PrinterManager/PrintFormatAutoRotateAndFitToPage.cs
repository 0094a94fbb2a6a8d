/*
 * Adds optional fit-to-page scaling, rotation and centering on top of the base print layout. Apply
 * first runs the base computation of the printable image area. It then sets Scale so the fixed
 * page fits that area, and rotates by 270 degrees when the page's shape disagrees with the
 * ticket's orientation. Centering is applied only when fit-to-page is off.
 */
using System.Printing;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PrintFormatAutoRotateAndFitToPage : PrintFormatBase
    {
        private readonly bool _isAutoRotateAndCenterNeeded;
        private readonly bool _isFitToPageNeeded;

        public PrintFormatAutoRotateAndFitToPage(IPageFormatterHelper pageFormatterHelper, bool isAutoSelectNeeded,
            bool isAutoRotateAndCenterNeeded, bool isFitToPageNeeded)
            : base(pageFormatterHelper, isAutoSelectNeeded)
        {
            _isAutoRotateAndCenterNeeded = isAutoRotateAndCenterNeeded;
            _isFitToPageNeeded = isFitToPageNeeded;
        }

        public override PrintFormatBase Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket)
        {
            base.Apply(printQueue, fixedPageSize, printTicket);
            if (_isFitToPageNeeded)
            {
                // The smaller ratio makes both dimensions fit; a 1000x800 page in an 800x800 area
                // gives min(0.8, 1.0) = 0.8.
                Scale = System.Math.Min(ImageWidth / _width, ImageHeight / _height);
            }

            if (_isAutoRotateAndCenterNeeded)
            {
                var m = new Size(_width * Scale, _height * Scale);
                // When rotating, the page's width and height swap roles, so the fit is recomputed
                // from the swapped ratios and m holds the swapped scaled size.
                if (IsNeedRotate(printTicket, fixedPageSize))
                {
                    if (_isFitToPageNeeded)
                    {
                        Scale = System.Math.Min(ImageWidth / _height, ImageHeight / _width);
                    }
                    m = new Size(_height * Scale, _width * Scale);
                    RotateTransform = new RotateTransform(270)
                                  {
                                      CenterX = _width * Scale / 2,
                                      CenterY = _width * Scale / 2
                                  };
                }
                // Without fit-to-page, Scale is still the value left by the base Apply, and m is
                // the scaled image size, swapped if rotated.
                if (!_isFitToPageNeeded)
                {
                    UpperLeftPoint = GetLeftUpperPoint(PrintPageSize, m);
                }
            }

            return this;
        }

        private Point GetLeftUpperPoint(Size printPageSize, Size imageSize)
        {
            // With Scale 1, an 800-wide page and a 600-wide image give x = (800 - 600) / 2 = 100.
            double xPoint = (printPageSize.Width - (imageSize.Width) / Scale) / 2;
            double yPoint = (printPageSize.Height - (imageSize.Height) / Scale) / 2;
            return new Point(xPoint, yPoint);
        }

        private bool IsNeedRotate(IPrintTicket printTicket, Size fixedPageSize)
        {
            // A page wider than tall needs rotation unless the ticket is landscape or reverse
            // landscape; a taller page needs it unless the ticket is portrait or reverse portrait.
            // A square page is never rotated.
            if ((fixedPageSize.Width > fixedPageSize.Height) &&
                ((printTicket.PageOrientation != PageOrientation.Landscape) &&
                 (printTicket.PageOrientation != PageOrientation.ReverseLandscape)))
            {
                return true;
            }

            if ((fixedPageSize.Width < fixedPageSize.Height) &&
                ((printTicket.PageOrientation != PageOrientation.Portrait) &&
                 (printTicket.PageOrientation != PageOrientation.ReversePortrait)))
            {
                return true;
            }

            return false;
        }
    }
}
