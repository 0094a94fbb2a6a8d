/*
 * The source page is read-only, while the destination page can be set.
 */
namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public interface IBookmarkPageInfo
    {
        int DestinationPageNumber { get; set; }
        int SourcePageNumber { get; }

    }
}
