using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Orthogonal drawing of the measuring tools: while Shift is held a new point keeps to the
    /// horizontal or the vertical through the point it is drawn from, whichever is nearer.
    /// </summary>
    public static class OrthoHelper
    {
        public static bool IsActive => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        public static Point Correct(Point position, Point anchor)
        {
            return Math.Abs(position.X - anchor.X) >= Math.Abs(position.Y - anchor.Y)
                ? new Point(position.X, anchor.Y)
                : new Point(anchor.X, position.Y);
        }

        /// <summary>
        /// As Correct(position, anchor); the free coordinate then snaps to the same coordinate of
        /// the nearest of the other points within snapDistance, so the point lines up with it.
        /// </summary>
        public static Point Correct(Point position, Point anchor, IEnumerable<Point> others, double snapDistance)
        {
            var corrected = Correct(position, anchor);
            var horizontal = corrected.Y == anchor.Y;
            var best = snapDistance;
            foreach (var other in others)
            {
                var distance = horizontal ? Math.Abs(other.X - corrected.X) : Math.Abs(other.Y - corrected.Y);
                if (distance > best)
                    continue;
                best = distance;
                corrected = horizontal ? new Point(other.X, anchor.Y) : new Point(anchor.X, other.Y);
            }
            return corrected;
        }
    }
}
