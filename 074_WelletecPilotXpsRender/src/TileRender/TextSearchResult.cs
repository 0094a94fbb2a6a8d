using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// One match on a page; SpanOffset is kept as given with BlockText, the containing block's
    /// text.
    /// </summary>
    public class TextSearchResult : PropertyChangedBase
    {
        public TextSearchResult(string blockText, Quad2D quad, int pageIndex, int spanOffset)
        {
            BlockText = blockText;
            Quad = quad;
            PageIndex = pageIndex;
            SpanOffset = spanOffset;
        }

        public string BlockText { get; }
        public Quad2D Quad { get; }
        public int PageIndex { get; }
        public int SpanOffset { get; }
    }
}
