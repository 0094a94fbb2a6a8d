/*
 * Per-page merge data that adds a numbering flag, composed page number, rotation angle and source
 * file to bookmark page info.
 */
using Welletec.Pilot.XpsRender.Bookmarks;

namespace Welletec.Pilot.Client.XpsMerger
{
    public interface IMergedPageInfo : IBookmarkPageInfo
    {
        bool HasNumeration { get; set; }
        int ComposedPageNumber { get; set; }
        int RotationAngle { get; set; }
        IFileInfo FileInfo { get; }
    }
}
