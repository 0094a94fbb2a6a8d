/*
 * Draws one filled mark per difference rect on a canvas over a scroll bar, all in the constructor.
 * Each rect's position and extent along the bar are scaled by the bar length over the document
 * size, and the mark spans the bar's thickness. Only the first comparedPageCount results are read,
 * and marks ignore hit tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Welletec.Pilot.Render;

namespace Welletec.Pilot.DocumentComparer.UI
{
    /// <summary>
    /// Marks the differences along a scroll bar: on a vertical bar each compared page's
    /// VscrollDiff rects (already in document-wide coordinates), on a horizontal bar the pages'
    /// shared HscrollDiff rects; positions are scaled from the document size to the bar's length.
    /// </summary>
    public class ScrollBarAdorner : AbstractDiffAdorner
    {
        private const double MIN_MARK_LENGTH = 2;

        public ScrollBarAdorner(ScrollBar scrollBar, List<DiffResult> diffs, double docSize, int comparedPageCount)
            : base(scrollBar)
        {
            IsHitTestVisible = false;
            AddVisualChild(_canvas);
            // With no results or a non-positive document size the canvas stays empty; this also
            // keeps scale from dividing by zero.
            if (diffs == null || docSize <= 0)
                return;

            var vertical = scrollBar.Orientation == Orientation.Vertical;
            var length = vertical ? scrollBar.ActualHeight : scrollBar.ActualWidth;
            var thickness = vertical ? scrollBar.ActualWidth : scrollBar.ActualHeight;
            // Example: a 400-pixel bar over a 20000-unit document gives 0.02, so a rect at top
            // 5000, height 50 becomes a mark at 100, height 1 raised to 2.
            var scale = length / docSize;

            // Distinct compares Rect by value, so equal horizontal rects from several pages draw
            // one mark.
            var rects = vertical
                ? diffs.Take(comparedPageCount).Where(d => d.VscrollDiff != null).SelectMany(d => d.VscrollDiff)
                : diffs.Take(comparedPageCount).Where(d => d.HscrollDiff != null).SelectMany(d => d.HscrollDiff).Distinct();

            foreach (var rect in rects)
            {
                var mark = new Rectangle { IsHitTestVisible = false };
                DiffColor.Instance.BindBrush(mark, Shape.FillProperty);
                if (vertical)
                {
                    mark.Width = thickness;
                    mark.Height = Math.Max(MIN_MARK_LENGTH, rect.Height * scale);
                    Canvas.SetLeft(mark, 0);
                    Canvas.SetTop(mark, rect.Top * scale);
                }
                else
                {
                    mark.Width = Math.Max(MIN_MARK_LENGTH, rect.Width * scale);
                    mark.Height = thickness;
                    Canvas.SetLeft(mark, rect.Left * scale);
                    Canvas.SetTop(mark, 0);
                }
                _canvas.Children.Add(mark);
            }
        }
    }
}
