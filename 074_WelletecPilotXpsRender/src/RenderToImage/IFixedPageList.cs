/*
 * Indexed access to fixed pages with a known page count.
 */
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.RenderToImage
{
    public interface IFixedPageList
    {
        int PageCount { get; }
        FixedPage GetPage(int pageIndex);
    }
}
