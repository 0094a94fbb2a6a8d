/*
 * Presents either a page media size or a printer's imageable area through the single
 * IPageImageableArea interface. Only one source is set, depending on which constructor was used.
 * For a media size, both origin and extent return the media width and height, and a missing
 * dimension reads as 0. For an imageable area, the four values are passed through unchanged.
 */
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class DPageImagibleArea : IPageImageableArea
    {
        private readonly PageMediaSize _pageMediaSize;
        private readonly PageImageableArea _pageImageableArea;

        public DPageImagibleArea(PageMediaSize pageMediaSize)
        {
            _pageMediaSize = pageMediaSize;
            _pageImageableArea = null;
        }

        public DPageImagibleArea(PageImageableArea pageImagibleArea)
        {
            _pageImageableArea = pageImagibleArea;
            _pageMediaSize = null;
        }

        public double OriginWidth
        {
            get
            {
                if (_pageMediaSize != null)
                    return _pageMediaSize.Width ?? 0;

                return _pageImageableArea.OriginWidth;
            }
        }

        public double OriginHeight
        {
            get
            {
                if (_pageMediaSize != null)
                    return _pageMediaSize.Height ?? 0;

                return _pageImageableArea.OriginHeight;
            }
        }

        public double ExtentWidth
        {
            get
            {
                if (_pageMediaSize != null)
                    return _pageMediaSize.Width ?? 0;

                return _pageImageableArea.ExtentWidth;
            }
        }

        public double ExtentHeight
        {
            get
            {
                if (_pageMediaSize != null)
                    return _pageMediaSize.Height ?? 0;

                return _pageImageableArea.ExtentHeight;
            }
        }
    }
}
