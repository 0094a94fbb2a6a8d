/*
 * Draws the tick marks of a slider track for all four placements by overriding the base tick bar's
 * rendering. OnRender first maps the value range onto the control's width or height, less
 * ReservedSpace. For each placement it picks a start point, a signed pixels-per-unit scale and a
 * signed tick length, and it flips these when the direction is reversed. It then draws end lines,
 * ticks from Ticks or TickFrequency, and selection marks. When SnapsToDevicePixels is on, it
 * collects the drawn positions into snapping guidelines. The epsilon helpers at the end let values
 * within rounding error of a bound count as equal.
 */
namespace Welletec.Pilot.Theme.Controls.Slider
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public class MetroTickBar : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            // Working copy of the rendered size: one axis is shrunk by ReservedSpace below, while
            // ActualWidth and ActualHeight stay intact for the final guidelines.
            var actualSize = new Size(this.ActualWidth, this.ActualHeight);
            var range = this.Maximum - this.Minimum;
            double topLeft = 0.0;
            double tickBarLength = 0.0;
            double logicalToPhysical = 1.0;
            double direction = 1.0;
            Point visualTickStart = new Point(0.0, 0.0);
            Point visualTickEnd = new Point(0.0, 0.0);
            // ReservedSpace is split evenly between both ends, so the first and last tick sit half
            // of it in from the edges.
            var halfReservedSpace = this.ReservedSpace * 0.5;
            switch (this.Placement)
            {
                case TickBarPlacement.Top:
                {
                    // Nothing is drawn when the reserved space leaves no positive length for the
                    // track.
                    if (GreaterThanOrClose(this.ReservedSpace, actualSize.Width))
                    {
                        return;
                    }

                    // Example: width 210 and ReservedSpace 10 leave 200 pixels, from x 5 to x 205,
                    // and a range of 0 to 100 gives 2 pixels per unit, so value 25 lands at x 55.
                    // A negative topLeft makes ticks run upward from the bottom edge.
                    actualSize.Width = actualSize.Width - this.ReservedSpace;
                    topLeft = -actualSize.Height;
                    visualTickStart = new Point(halfReservedSpace, actualSize.Height);
                    visualTickEnd = new Point(halfReservedSpace + actualSize.Width, actualSize.Height);
                    logicalToPhysical = actualSize.Width / range;
                    direction = 1.0;
                    break;
                }

                case TickBarPlacement.Bottom:
                {
                    if (GreaterThanOrClose(this.ReservedSpace, actualSize.Width))
                    {
                        return;
                    }

                    actualSize.Width = actualSize.Width - this.ReservedSpace;
                    // A positive height makes ticks run down from the top edge.
                    topLeft = actualSize.Height;
                    visualTickStart = new Point(halfReservedSpace, 0.0);
                    visualTickEnd = new Point(halfReservedSpace + actualSize.Width, 0.0);
                    logicalToPhysical = actualSize.Width / range;
                    direction = 1.0;
                    break;
                }

                case TickBarPlacement.Left:
                {
                    if (GreaterThanOrClose(this.ReservedSpace, actualSize.Height))
                    {
                        return;
                    }

                    // Vertical values grow upward, so the start sits at the bottom and the scale
                    // is negative. Example: height 110 with ReservedSpace 10 gives start y 105 and
                    // end y 5. A range of 0 to 10 then gives -10 pixels per unit, and value 3
                    // lands at y 75.
                    actualSize.Height = actualSize.Height - this.ReservedSpace;
                    // Ticks start at the right edge and extend left across the full width.
                    topLeft = -actualSize.Width;
                    visualTickStart = new Point(actualSize.Width, actualSize.Height + halfReservedSpace);
                    visualTickEnd = new Point(actualSize.Width, halfReservedSpace);
                    logicalToPhysical = (actualSize.Height / range) * -1;
                    direction = -1.0;
                    break;
                }

                case TickBarPlacement.Right:
                {
                    if (GreaterThanOrClose(this.ReservedSpace, actualSize.Height))
                    {
                        return;
                    }

                    actualSize.Height = actualSize.Height - this.ReservedSpace;
                    // Ticks start at the left edge and extend right across the full width.
                    topLeft = actualSize.Width;
                    visualTickStart = new Point(0.0, actualSize.Height + halfReservedSpace);
                    visualTickEnd = new Point(0.0, halfReservedSpace);
                    logicalToPhysical = (actualSize.Height / range) * -1;
                    direction = -1.0;
                    break;
                }
            }

            // Every tick is as long as the cross-axis size, signed so it points into the control.
            tickBarLength = topLeft;

            // Reversal swaps the ends and negates the scale so the minimum sits at the opposite
            // end. It also flips direction, which decides which way the selection triangles
            // extend.
            if (this.IsDirectionReversed)
            {
                direction = -direction;
                logicalToPhysical = logicalToPhysical * -1;
                var tempPt = visualTickStart;
                visualTickStart = visualTickEnd;
                visualTickEnd = tempPt;
            }

            var pen = new Pen(this.Fill, 1.0);
            var snapsToDevicePixels = this.SnapsToDevicePixels;
            // Guideline lists exist only when snapping is on; every Add below is guarded by the
            // same flag.
            DoubleCollection xGuidelineCollection = snapsToDevicePixels ? new DoubleCollection() : null;
            DoubleCollection yGuidelineCollection = snapsToDevicePixels ? new DoubleCollection() : null;
            if (this.Placement == TickBarPlacement.Left || this.Placement == TickBarPlacement.Right)
            {
                // Spacing is raised to at least range divided by pixel length, so ticks are never
                // denser than about one per pixel. Example: a range of 100 over 50 pixels forces a
                // spacing of at least 2.
                double tickFrequency = this.TickFrequency;
                if (tickFrequency > 0.0)
                {
                    double maxTicks = (this.Maximum - this.Minimum) / actualSize.Height;
                    if (tickFrequency < maxTicks)
                    {
                        tickFrequency = maxTicks;
                    }
                }

                // Lines at both ends of the range are drawn unconditionally, which is why the tick
                // loops below leave out the exact bounds.
                dc.DrawLine(pen, visualTickStart, new Point(visualTickStart.X + topLeft, visualTickStart.Y));
                dc.DrawLine(pen, new Point(visualTickStart.X, visualTickEnd.Y), new Point(visualTickStart.X + topLeft, visualTickEnd.Y));

                if (snapsToDevicePixels)
                {
                    xGuidelineCollection.Add(visualTickStart.X);
                    // Guidelines sit half a pixel from the line's centre, at the edge of the
                    // 1.0-wide pen stroke.
                    yGuidelineCollection.Add(visualTickStart.Y - 0.5);

                    xGuidelineCollection.Add(visualTickStart.X + topLeft);
                    yGuidelineCollection.Add(visualTickEnd.Y - 0.5);

                    xGuidelineCollection.Add(visualTickStart.X + tickBarLength);
                }

                var dc3 = this.Ticks;
                // An explicit Ticks collection takes precedence over TickFrequency. Values at or
                // within rounding error of Minimum or Maximum are skipped, since the end lines
                // already mark them.
                if (dc3 != null && dc3.Count > 0)
                {
                    foreach (double tick in dc3)
                    {
                        if (!LessThanOrClose(tick, this.Minimum) && !GreaterThanOrClose(tick, this.Maximum))
                        {
                            // Position is the value's offset from Minimum times the signed scale,
                            // added to the start point.
                            var y = (tick - this.Minimum) * logicalToPhysical + visualTickStart.Y;
                            dc.DrawLine(pen, new Point(visualTickStart.X, y), new Point(visualTickStart.X + tickBarLength, y));

                            if (snapsToDevicePixels)
                            {
                                yGuidelineCollection.Add(y - 0.5);
                            }
                        }
                    }
                }
                else if (tickFrequency > 0.0)
                {
                    // Frequency ticks count from Minimum. The first is one spacing in, and the
                    // loop stops before range, so the end lines stay the only marks at the bounds.
                    // Example: range 10 and spacing 3 draw ticks at 3, 6 and 9.
                    for (double tick = tickFrequency; tick < range; tick += tickFrequency)
                    {
                        var y = (tick * logicalToPhysical) + visualTickStart.Y;
                        dc.DrawLine(pen, new Point(visualTickStart.X, y), new Point(visualTickStart.X + tickBarLength, y));

                        if (snapsToDevicePixels)
                        {
                            yGuidelineCollection.Add(y - 0.5);
                        }
                    }
                }

                // Selection marks are two filled triangles, at SelectionStart and SelectionEnd,
                // each reaching one tick length along the axis. The end triangle extends opposite
                // to the start one, so with start below end both reach into the selected span.
                if (this.IsSelectionRangeEnabled)
                {
                    var y = ((this.SelectionStart - this.Minimum) * logicalToPhysical) + visualTickStart.Y;
                    var pt = new Point(visualTickStart.X, y);
                    var pt2 = new Point(visualTickStart.X + tickBarLength, y);
                    var pt3 = new Point(
                        visualTickStart.X + tickBarLength,
                        y + (Math.Abs(tickBarLength) * direction));
                    PathSegment[] pathSegmentArray =
                    {
                        new LineSegment(pt3, true),
                        new LineSegment(pt, true)
                    };
                    var geometry = new PathGeometry(new[] { new PathFigure(pt2, pathSegmentArray, true) });
                    dc.DrawGeometry(this.Fill, pen, geometry);

                    y = ((this.SelectionEnd - this.Minimum) * logicalToPhysical) + visualTickStart.Y;
                    pt = new Point(visualTickStart.X, y);
                    pt2 = new Point(visualTickStart.X + tickBarLength, y);
                    pt3 = new Point(
                        visualTickStart.X + tickBarLength,
                        y - (Math.Abs(tickBarLength) * direction));
                    pathSegmentArray = new PathSegment[]
                    {
                        new LineSegment(pt3, true),
                        new LineSegment(pt, true)
                    };
                    geometry = new PathGeometry(new[] { new PathFigure(pt2, pathSegmentArray, true) });
                    dc.DrawGeometry(this.Fill, pen, geometry);
                }
            }
            else
            {
                double tickFrequency = this.TickFrequency;
                if (tickFrequency > 0.0)
                {
                    double maxTicks = (this.Maximum - this.Minimum) / actualSize.Width;
                    if (tickFrequency < maxTicks)
                    {
                        tickFrequency = maxTicks;
                    }
                }

                // Draw Min/Max Line
                dc.DrawLine(pen, visualTickStart, new Point(visualTickStart.X, visualTickStart.Y + topLeft));
                dc.DrawLine(pen, new Point(visualTickEnd.X, visualTickStart.Y), new Point(visualTickEnd.X, visualTickStart.Y + topLeft));
                if (snapsToDevicePixels)
                {
                    xGuidelineCollection.Add(visualTickStart.X - 0.5);
                    yGuidelineCollection.Add(visualTickStart.Y);

                    xGuidelineCollection.Add(visualTickStart.X - 0.5);
                    yGuidelineCollection.Add(visualTickEnd.Y + topLeft);

                    yGuidelineCollection.Add(visualTickEnd.Y + tickBarLength);
                }

                var dc2 = this.Ticks;
                if (dc2 != null && dc2.Count > 0)
                {
                    foreach (double tick in dc2)
                    {
                        if (!LessThanOrClose(tick, this.Minimum) && !GreaterThanOrClose(tick, this.Maximum))
                        {
                            var x = (tick - this.Minimum) * logicalToPhysical + visualTickStart.X;
                            dc.DrawLine(pen, new Point(x, visualTickStart.Y), new Point(x, visualTickStart.Y + tickBarLength));

                            if (snapsToDevicePixels)
                            {
                                xGuidelineCollection.Add(x - 0.5);
                            }
                        }
                    }
                }
                else if (tickFrequency > 0.0)
                {
                    for (double tick = tickFrequency; tick < range; tick += tickFrequency)
                    {
                        var x = (tick * logicalToPhysical) + visualTickStart.X;
                        dc.DrawLine(pen, new Point(x, visualTickStart.Y), new Point(x, visualTickStart.Y + tickBarLength));

                        if (snapsToDevicePixels)
                        {
                            xGuidelineCollection.Add(x - 0.5);
                        }
                    }
                }

                if (this.IsSelectionRangeEnabled)
                {
                    // The horizontal selection is one thick bar whose width is three quarters of
                    // the tick length. Its stroke spans from the y where the ticks end to that y
                    // plus the bar width, and runs from x 0 to the SelectionEnd position.
                    var halfWidth = (Math.Abs(tickBarLength) * 0.75);
                    var offsetFromRootView = visualTickStart.Y + tickBarLength + (halfWidth / 2);
                    var pen1 = new Pen(this.Fill, halfWidth);
                    dc.DrawLine(
                        pen1,
                        new Point(0.0, offsetFromRootView),
                        new Point(((this.SelectionEnd - this.Minimum) * logicalToPhysical) + visualTickStart.X, offsetFromRootView));
                }
            }

            if (snapsToDevicePixels)
            {
                // The control's full far edges close both lists; assigning them makes WPF snap
                // this visual's rendering to the collected positions.
                xGuidelineCollection.Add(this.ActualWidth);
                yGuidelineCollection.Add(this.ActualHeight);

                this.VisualXSnappingGuidelines = xGuidelineCollection;
                this.VisualYSnappingGuidelines = yGuidelineCollection;
            }
        }

        /// <summary>
        /// Machine epsilon for double, the gap between 1.0 and the next larger representable value.
        /// </summary>
        internal const double DBL_EPSILON = 2.220446049250313e-16;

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

            // The tolerance grows with magnitude and has a floor of 10 epsilon. For 0 and 0 it is
            // about 2.2e-15; for two values near 100 it is (100 + 100 + 10) times epsilon.
            var value3 = ((Math.Abs(value1) + Math.Abs(value2)) + 10.0) * DBL_EPSILON;
            var value4 = value1 - value2;
            return (-value3 < value4) && (value3 > value4);
        }
    }
}
