/*
 * Holds a point and a scale that are fixed at construction, plus a ViewState that callers may
 * assign or replace at any time afterwards.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender
{
    public class ScrollPosition
    {
        public ScrollPosition(Point position, double scale)
        {
            Position = position;
            Scale = scale;
        }

        public Point Position { get; private set; }
        public double Scale { get; private set; }
        public ViewState ViewState { get; set; }
    }
}
