/*
 * Holds one merged page's source file, source page and file info, together with its destination
 * and composed page numbers, whether it has numeration, and its rotation angle.
 */
using Welletec.Pilot.XpsRender.Bookmarks;

namespace Welletec.Pilot.Client.XpsMerger
{
    public class SimpleMergedPageInfo : IMergedPageInfo, IBookmarkPageInfo
    {
        public string SourceFilePath { get; set; }
        public int SourcePageNumber { get; set; }
        public int DestinationPageNumber { get; set; }
        public bool HasNumeration { get; set; }
        public int ComposedPageNumber { get; set; }
        public int RotationAngle { get; set; }
        public IFileInfo FileInfo { get; set; }
    }
}
