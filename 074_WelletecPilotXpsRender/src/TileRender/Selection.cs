/*
 * Describes a selection on one page: the quads to draw, the start and end points of the selected
 * area, and a flag marking a search match, which is false unless given.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class Selection
    {
        public int PageIndex { get; }

        public Quad2D[] Quads { get; }

        public (Point2D start, Point2D end) SelectedArea { get; }

        public bool IsSearchMatch { get; }

        public Selection(int pageIndex, Quad2D[] quads, (Point2D start, Point2D end) selectedArea, bool isSearchMatch = false)
        {
            PageIndex = pageIndex;
            Quads = quads;
            SelectedArea = selectedArea;
            IsSearchMatch = isSearchMatch;
        }
    }
}
