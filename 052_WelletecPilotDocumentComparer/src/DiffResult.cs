using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Differences found for one comparison, kept for highlighting and scroll markers.
    /// </summary>
    public struct DiffResult
    {
        public List<Rect> TextDiff;
        public GeometryGroup GeometryDiff;
        public List<Rect> VscrollDiff;
        public List<Rect> HscrollDiff;
        public int TextDiffLength;
    }
}
