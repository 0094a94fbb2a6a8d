/*
 * Settable record tying a page of the merged document to its source file and page, with numbering,
 * composed number, rotation angle and file info.
 */
using Welletec.Pilot.XpsRender.Bookmarks;

namespace Welletec.Pilot.XpsRender.Merger
{
  public class SimpleMergedPageInfo : IMergedPageInfo, IBookmarkPageInfo
  {
    public string SourceFilePath { set; get; }

    public int SourcePageNumber { set; get; }

    public int DestinationPageNumber { set; get; }

    public bool HasNumeration { set; get; }

    public int ComposedPageNumber { set; get; }

    public int RotationAngle { set; get; }

    public IFileInfo FileInfo { set; get; }
  }
}
