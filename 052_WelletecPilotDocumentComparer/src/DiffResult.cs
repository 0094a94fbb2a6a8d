/*
 * Holds one comparison's text, overlay, geometry and scroll-marker results; only the first three
 * count as a difference.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Welletec.Pilot.DocumentComparer.OverlayEngine;

namespace Welletec.Pilot.DocumentComparer
{
    public class DiffResult
    {
        public List<DiffRects> TextDiff;
        public List<OverlayDiff> OverlayDiffs;
        public GeometryGroup GeometryDiff;
        public List<Rect> VscrollDiff;
        public List<Rect> HscrollDiff;
        public int TextDiffLength;

        /// <summary>
        /// A null member counts as empty, because a lifted null comparison with 0 is false.
        /// </summary>
        public bool HasDifference() => TextDiff?.Count > 0 || OverlayDiffs?.Count > 0 || GeometryDiff?.Children.Count > 0;
    }
}
