/*
 * Collects difference groups by page index. Add creates a page's list on first use. ByPage returns
 * that stored list, or a new empty list for a page that has no entries.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer
{
    internal class GlyphDifference
    {        
        public List<DiffRects> ByPage(int pageIndex)
        {
            return _diff.TryGetValue(pageIndex, out var rects) ? rects : new List<DiffRects>();
        }
        
        public void Add(int pageIndex, DiffRects rect)
        {
            if (!_diff.TryGetValue(pageIndex, out var rects))
            {
                rects = new List<DiffRects>();
                _diff.Add(pageIndex, rects);
            }
            
            rects.Add(rect);
        }
        
        private readonly Dictionary<int, List<DiffRects>> _diff = new Dictionary<int, List<DiffRects>>();
    }
}
