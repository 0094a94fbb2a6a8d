/*
 * Holds one bookmark page mapping: a fixed source page number and a destination page number that
 * can be reassigned.
 */
namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public partial class PageInfo : IBookmarkPageInfo
    {
        public PageInfo(int sourcePageNumber, int destinationPageNumber)
        {
            SourcePageNumber = sourcePageNumber;
            DestinationPageNumber = destinationPageNumber;
        }

        public int DestinationPageNumber { get; set; }

        public int SourcePageNumber { get; }
    }
}
