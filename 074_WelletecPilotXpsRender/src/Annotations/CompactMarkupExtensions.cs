/*
 * Mirrors a point vertically against the page height, so (5, 30) on a 100-high page becomes (5,
 * 70).
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System.Windows;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public static class CompactMarkupExtensions
    {
        public static Point ConvertMarkupPoint(this Point point, Size pageSize)
        {
            return new Point(point.X, pageSize.Height - point.Y);
        }
    }
}
