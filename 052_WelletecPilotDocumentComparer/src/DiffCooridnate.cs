using System.Windows;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// One difference to navigate to: its bounds on a page (page units) and the zero-based page.
    /// </summary>
    public class DiffCooridnate
    {
        public DiffCooridnate(Rect boundsRect, int pageNumber)
        {
            BoundsRect = boundsRect;
            PageNumber = pageNumber;
        }

        public Rect BoundsRect { get; }

        public int PageNumber { get; }

        /// <summary>
        /// The point a document keeps in its Points for this difference: the top left corner.
        /// </summary>
        public Point PositionPoint => BoundsRect.TopLeft;
    }
}
