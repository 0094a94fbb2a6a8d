/*
 * Per-page data for a merged document: the source file, whether the page is numbered, its composed
 * number and its rotation angle.
 */
using Welletec.Pilot.XpsRender.Bookmarks;

namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IMergedPageInfo: IBookmarkPageInfo
    {
        bool HasNumeration { get; set; }

        int ComposedPageNumber { get; set; }
        int RotationAngle { get; set; }

        IFileInfo FileInfo { get; }
    }
}
