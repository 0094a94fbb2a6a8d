/*
 * Decides for each page index whether the page is included, and carries a display title.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public interface IPageFilter
    {
        bool Accept(int pageIndex);
        string Title { get; }
    }
}
