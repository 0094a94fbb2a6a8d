/*
 * Carries one page's extracted text as flat arrays of character codes, quad coordinates, cell
 * indices and rectangle coordinates, plus the page size, through get-only properties. The
 * constructor keeps the passed arrays themselves, so later changes to them show through.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public sealed class ComparisonTextPage
    {
        public ComparisonTextPage(int[] characters, float[] quads, int[] cells, float[] rectangles, float pageWidth, float pageHeight)
        {
            Characters = characters;
            Quads = quads;
            Cells = cells;
            Rectangles = rectangles;
            PageWidth = pageWidth;
            PageHeight = pageHeight;
        }

        public int[] Characters { get; }

        public float[] Quads { get; }

        public int[] Cells { get; }

        public float[] Rectangles { get; }

        public float PageWidth { get; }

        public float PageHeight { get; }
    }
}
