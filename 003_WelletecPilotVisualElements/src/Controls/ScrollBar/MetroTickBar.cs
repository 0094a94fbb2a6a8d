/*
 * Draws the tick marks and selection markers for a slider-style TickBar. The base renderer runs
 * first, and then this method draws its own marks. Placement picks the track axis and the side
 * ticks grow toward, ReservedSpace is cut from the track length half at each end, and a
 * pixels-per-value scale maps values onto the track. Ticks come from the Ticks collection if it
 * has any entries, otherwise from TickFrequency steps. When SnapsToDevicePixels is set, the drawn
 * coordinates are collected as snapping guidelines.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls.ScrollBar
{
    public class MetroTickBar : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Size tickBarSize = new Size(ActualWidth, ActualHeight);
            // The value span is used both as the divisor for the pixel scale and as the upper
            // bound of the frequency-tick loops.
            double range = Maximum - Minimum;
            double controlSize = 0.0, sideSize;
            double paintLength = 1.0;
            double paintFactor = 1.0;
            Point start = new Point(0, 0);
            Point end = new Point(0, 0);
            // Half of ReservedSpace is an inset at each end of the track. For example, a width of
            // 100 with ReservedSpace 10 leaves a track of 90 that runs from x = 5 to x = 95.
            double selectionSide = ReservedSpace * 0.5;

            switch (Placement)
            {
                case TickBarPlacement.Top:
                    // If the reserved space takes up the whole length, or comes within rounding
                    // tolerance of it, nothing is drawn beyond what the base renderer drew.
                    if (GreaterThanOrClose(ReservedSpace, tickBarSize.Width))
                    {
                        return;
                    }
                    tickBarSize.Width = tickBarSize.Width - ReservedSpace;
                    // A negative controlSize makes ticks grow upward from the bottom edge. Bottom
                    // placement uses a positive value so ticks grow down from the top edge.
                    controlSize = -tickBarSize.Height;
                    start = new Point(selectionSide, tickBarSize.Height);
                    end = new Point(selectionSide + tickBarSize.Width, tickBarSize.Height);
                    // Pixels per value unit along the track; a track of 90 with a range of 10
                    // gives 9.
                    paintLength = (double)(tickBarSize.Width) / range;
                    paintFactor = 1.0;
                    break;

                case TickBarPlacement.Bottom:
                    if (GreaterThanOrClose(ReservedSpace, tickBarSize.Width))
                    {
                        return;
                    }
                    tickBarSize.Width = tickBarSize.Width - ReservedSpace;
                    controlSize = tickBarSize.Height;
                    start = new Point(selectionSide, 0);
                    end = new Point(selectionSide + tickBarSize.Width, 0);
                    paintLength = (double)(tickBarSize.Width) / range;
                    paintFactor = 1.0;
                    break;

                case TickBarPlacement.Left:
                    if (GreaterThanOrClose(ReservedSpace, tickBarSize.Height))
                    {
                        return;
                    }
                    tickBarSize.Height = tickBarSize.Height - ReservedSpace;
                    controlSize = -tickBarSize.Width;
                    // Vertical tracks start at the bottom and end at the top, and the scale is
                    // negated so that larger values move upward. With a height of 100,
                    // ReservedSpace 10 and range 10, start.Y is 95, end.Y is 5 and paintLength is
                    // -9.
                    start = new Point(tickBarSize.Width, tickBarSize.Height + selectionSide);
                    end = new Point(tickBarSize.Width, selectionSide);
                    paintLength = (double)(tickBarSize.Height) / range * -1.0;
                    paintFactor = -1.0;
                    break;

                case TickBarPlacement.Right:
                    if (GreaterThanOrClose(ReservedSpace, tickBarSize.Height))
                    {
                        return;
                    }
                    tickBarSize.Height = tickBarSize.Height - ReservedSpace;
                    controlSize = tickBarSize.Width;
                    start = new Point(0, tickBarSize.Height + selectionSide);
                    end = new Point(0, selectionSide);
                    paintLength = (double)(tickBarSize.Height) / range * -1.0;
                    paintFactor = -1.0;
                    break;
            }

            // Ticks and selection markers span the full thickness of the control.
            sideSize = controlSize;

            Point swap;
            // Reversal swaps the end points and flips both signs, so Minimum is drawn at the other
            // end and the selection triangles point the other way.
            if (IsDirectionReversed)
            {
                paintFactor = -paintFactor;
                paintLength *= -1.0;
                swap = start;
                start = end;
                end = swap;
            }

            // Pen is used for ticks etc.
            Pen pen = new Pen(Fill, 1);
            // Snapping is only done in the minor dimension - in the
            // major dimension we need the full precision so that
            // the ticks are drawn in the correct place.
            bool snapsToDevicePixels = SnapsToDevicePixels;
            // guidelines collects X coordinates and perpendicularGuidelines collects Y coordinates
            // for both orientations; they stay null when snapping is off and are only touched
            // inside snapsToDevicePixels checks.
            DoubleCollection guidelines = snapsToDevicePixels ? new DoubleCollection() : null;
            DoubleCollection perpendicularGuidelines = snapsToDevicePixels ? new DoubleCollection() : null;

            if (Placement == TickBarPlacement.Left || Placement == TickBarPlacement.Right)
            {
                //
                // 1. Ticks
                //
                double minorDelta = TickFrequency;
                // Clamps the step so there is at most about one tick per pixel. A range of 1000
                // over 100 pixels gives majorDelta 10, so a TickFrequency of 1 becomes 10.
                if (minorDelta > 0)
                {
                    double majorDelta = (Maximum - Minimum) / tickBarSize.Height;
                    if (minorDelta < majorDelta)
                    {
                        minorDelta = majorDelta;
                    }
                }

                // Paint base line
                dc.DrawLine(pen, start, new Point(start.X + controlSize, start.Y));
                // Draws the tick at the far end of the track; the line above it draws the tick at
                // the start.
                dc.DrawLine(pen, new Point(start.X, end.Y), new Point(start.X + controlSize, end.Y));
                if (snapsToDevicePixels)
                {
                    guidelines.Add(start.X);
                    perpendicularGuidelines.Add(start.Y - 0.5);
                    guidelines.Add(start.X + controlSize);
                    perpendicularGuidelines.Add(end.Y - 0.5);
                    guidelines.Add(start.X + sideSize);
                }

                DoubleCollection autoToolTipTicks = Ticks;
                // An explicit Ticks collection takes priority over TickFrequency. Values equal to
                // Minimum or Maximum, or within tolerance of them, are skipped because the end
                // lines already mark those positions, and values outside the range are skipped as
                // well.
                if (autoToolTipTicks != null && autoToolTipTicks.Count > 0)
                {
                    for (int i = 0; i < autoToolTipTicks.Count; i++)
                    {
                        if (LessThanOrClose(autoToolTipTicks[i], Minimum) || GreaterThanOrClose(autoToolTipTicks[i], Maximum))
                        {
                            continue;
                        }

                        double value = autoToolTipTicks[i] - Minimum;
                        double offset = value * paintLength + start.Y;
                        dc.DrawLine(pen, new Point(start.X, offset), new Point(start.X + sideSize, offset));
                        if (snapsToDevicePixels)
                        {
                            perpendicularGuidelines.Add(offset - 0.5);
                        }
                    }
                }
                else if (minorDelta > 0)
                {
                    // i is measured from Minimum. It starts one step in and stops before range, so
                    // only interior ticks are drawn.
                    for (double i = minorDelta; i < range; i += minorDelta)
                    {
                        double offset = i * paintLength + start.Y;
                        dc.DrawLine(pen, new Point(start.X, offset), new Point(start.X + sideSize, offset));
                        if (snapsToDevicePixels)
                        {
                            perpendicularGuidelines.Add(offset - 0.5);
                        }
                    }
                }

                // Draws two filled triangles. Each one starts at the tick tip, moves one tick
                // length along the track, and closes back at the track edge. The triangle at
                // SelectionEnd is offset the opposite way from the one at SelectionStart, so the
                // two point toward or away from each other depending on paintFactor.
                if (IsSelectionRangeEnabled)
                {
                    double offset = (SelectionStart - Minimum) * paintLength + start.Y;
                    Point startPoint = new Point(start.X, offset);
                    Point endPoint = new Point(start.X + sideSize, offset);
                    Point middlePoint = new Point(start.X + sideSize, offset + (Math.Abs(sideSize) * paintFactor));
                    PathSegment[] segments = new PathSegment[] { new LineSegment(middlePoint, true), new LineSegment(startPoint, true) };
                    PathGeometry geometry = new PathGeometry(new PathFigure[] { new PathFigure(endPoint, segments, true) });
                    dc.DrawGeometry(Fill, pen, geometry);

                    //update SelectionEnd here
                    offset = (SelectionEnd - Minimum) * paintLength + start.Y;
                    startPoint = new Point(start.X, offset);
                    endPoint = new Point(start.X + sideSize, offset);
                    middlePoint = new Point(start.X + sideSize, offset - (Math.Abs(sideSize) * paintFactor));
                    segments = new PathSegment[] { new LineSegment(middlePoint, true), new LineSegment(startPoint, true) };
                    geometry = new PathGeometry(new PathFigure[] { new PathFigure(endPoint, segments, true) });
                    dc.DrawGeometry(Fill, pen, geometry);
                }
            }
            else
            {
                // The horizontal branch mirrors the vertical one, with X as the track axis and Y
                // as the tick direction.
                double minorDelta = TickFrequency;
                if (minorDelta > 0)
                {
                    double majorDelta = (Maximum - Minimum) / tickBarSize.Width;
                    if (minorDelta < majorDelta)
                    {
                        minorDelta = majorDelta;
                    }
                }

                // Paint base line
                dc.DrawLine(pen, start, new Point(start.X, start.Y + controlSize));
                dc.DrawLine(pen, new Point(end.X, start.Y), new Point(end.X, start.Y + controlSize));
                if (snapsToDevicePixels)
                {
                    // start.X is added twice and end.Y + sideSize equals end.Y + controlSize, so
                    // the collections can hold repeated values.
                    guidelines.Add(start.X - 0.5);
                    perpendicularGuidelines.Add(start.Y);
                    guidelines.Add(start.X - 0.5);
                    perpendicularGuidelines.Add(end.Y + controlSize);
                    perpendicularGuidelines.Add(end.Y + sideSize);
                }

                DoubleCollection autoToolTipTicks = Ticks;
                if (autoToolTipTicks != null && autoToolTipTicks.Count > 0)
                {
                    for (int i = 0; i < autoToolTipTicks.Count; i++)
                    {
                        if (LessThanOrClose(autoToolTipTicks[i], Minimum) || GreaterThanOrClose(autoToolTipTicks[i], Maximum))
                        {
                            continue;
                        }

                        double value = autoToolTipTicks[i] - Minimum;
                        double offset = value * paintLength + start.X;
                        dc.DrawLine(pen, new Point(offset, start.Y), new Point(offset, start.Y + sideSize));
                        if (snapsToDevicePixels)
                        {
                            guidelines.Add(offset - 0.5);
                        }
                    }
                }
                else if (minorDelta > 0)
                {
                    for (double i = minorDelta; i < range; i += minorDelta)
                    {
                        double offset = i * paintLength + start.X;
                        dc.DrawLine(pen, new Point(offset, start.Y), new Point(offset, start.Y + sideSize));
                        if (snapsToDevicePixels)
                        {
                            guidelines.Add(offset - 0.5);
                        }
                    }
                }

                if (IsSelectionRangeEnabled)
                {
                    double offset = (SelectionStart - Minimum) * paintLength + start.X;
                    Point startPoint = new Point(offset, start.Y);
                    Point endPoint = new Point(offset, start.Y + sideSize);
                    Point middlePoint = new Point(offset + (Math.Abs(sideSize) * paintFactor), start.Y + sideSize);
                    PathSegment[] segments = new PathSegment[] { new LineSegment(middlePoint, true), new LineSegment(startPoint, true) };
                    PathGeometry geometry = new PathGeometry(new PathFigure[] { new PathFigure(endPoint, segments, true) });
                    dc.DrawGeometry(Fill, pen, geometry);

                    //update SelectionEnd here
                    offset = (SelectionEnd - Minimum) * paintLength + start.X;
                    startPoint = new Point(offset, start.Y);
                    endPoint = new Point(offset, start.Y + sideSize);
                    middlePoint = new Point(offset - (Math.Abs(sideSize) * paintFactor), start.Y + sideSize);
                    segments = new PathSegment[] { new LineSegment(middlePoint, true), new LineSegment(startPoint, true) };
                    geometry = new PathGeometry(new PathFigure[] { new PathFigure(endPoint, segments, true) });
                    dc.DrawGeometry(Fill, pen, geometry);
                }
            }

            // The control's full width and height are added as the final guidelines before the
            // collections are assigned to the visual's snapping properties.
            if (snapsToDevicePixels)
            {
                guidelines.Add(ActualWidth);
                perpendicularGuidelines.Add(ActualHeight);
                VisualXSnappingGuidelines = guidelines;
                VisualYSnappingGuidelines = perpendicularGuidelines;
            }
        }

        /// <summary>
        /// These comparisons treat values within AreClose tolerance as equal, so a tick that lands
        /// a rounding error away from Minimum or Maximum is still treated as sitting on the end.
        /// </summary>
        private static bool GreaterThanOrClose(double value1, double value2)
        {
            return value1 > value2 || AreClose(value1, value2);
        }

        private static bool LessThanOrClose(double value1, double value2)
        {
            return value1 < value2 || AreClose(value1, value2);
        }

        private static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            // The tolerance grows with the size of the operands. For 1 and 1 + 1e-15, eps is (1 +
            // 1 + 10) × DBL_EPSILON ≈ 2.66e-15, so the delta of 1e-15 counts as close.
            Double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * DBL_EPSILON;
            Double delta = value1 - value2;
            return(-eps < delta) && (eps > delta);
        }

        /// <summary>
        /// The relative tolerance unit that AreClose scales by magnitude.
        /// </summary>
        internal const double DBL_EPSILON = 2.220446049250313e-016;
    }
}
