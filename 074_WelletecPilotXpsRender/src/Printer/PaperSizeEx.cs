/*
 * Pairs a page number with its System.Drawing.Printing paper size, both set by the constructor and
 * read-only outside the class.
 */
using System.Drawing.Printing;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PaperSizeEx
    {
        public PaperSizeEx(int pageNumb, PaperSize paperSize)
        {
            PageNumb = pageNumb;
            PaperSize = paperSize;
        }

        public int PageNumb { get; private set; }
        public PaperSize PaperSize { get; private set; }
    }
}
