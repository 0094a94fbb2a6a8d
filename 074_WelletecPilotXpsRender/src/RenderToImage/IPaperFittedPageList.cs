/*
 * Adds per-page sizes and a page overload scaled by a paper factor to the fixed page list.
 */
using System.Windows;
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.RenderToImage
{
    public interface IPaperFittedPageList : IFixedPageList
    {
        Size GetPageSize(int pageIndex);
        FixedPage GetPage(int pageIndex, double paperScale);
    }
}
