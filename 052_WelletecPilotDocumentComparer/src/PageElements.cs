using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// The text of one page read for comparison: its glyphs in reading order and the page's
    /// zero-based index.
    /// </summary>
    public class PageElements
    {
        public PageElements(List<ProtoGlyph> protoGlyphs, int pageIndex)
        {
            ProtoGlyphs = protoGlyphs;
            PageIndex = pageIndex;
        }

        public List<ProtoGlyph> ProtoGlyphs { get; }

        public int PageIndex { get; }
    }
}
