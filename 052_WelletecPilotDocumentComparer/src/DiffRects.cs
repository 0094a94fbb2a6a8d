/*
 * Groups the rectangles of one difference and gives the smallest axis-aligned rectangle that
 * encloses all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.DocumentComparer
{
    public class DiffRects
    {
        private readonly List<Rect> _rects;

        public IReadOnlyList<Rect> Rects => _rects;

        /// <summary>
        /// Built from the outermost edges of every rect. LINQ Min and Max throw on an empty list,
        /// so at least one rect is required.
        /// </summary>
        public Rect UnionRect => new Rect(new Point(_rects.Min(x => x.Left), _rects.Min(x => x.Top)), new Point(_rects.Max(x => x.Right), _rects.Max(x => x.Bottom)));

        public DiffRects(List<Rect> rects)
        {
            _rects = rects;
        }
    }
}
