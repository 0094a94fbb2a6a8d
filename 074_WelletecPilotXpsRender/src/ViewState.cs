/*
 * Read-only snapshot of zoom, page index, X and Y offsets and viewport width, all set once in the
 * constructor, which takes viewport width last.
 */
namespace Welletec.Pilot.XpsRender
{
    public class ViewState
    {
        public ViewState(double zoom, int pageIndex, double x, double y, double viewportWidth)
        {
            Zoom = zoom;
            ViewportWidth = viewportWidth;
            PageIndex = pageIndex;
            X = x;
            Y = y;
        }

        public double Zoom { get; }
        public int PageIndex { get; }
        public double X { get; }
        public double Y { get; }
        public double ViewportWidth { get; }
    }
}
