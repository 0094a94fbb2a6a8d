using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public static partial class AnnotationsHelper
    {
        /// <summary>
        /// The form MergerHelper calls: a red pencil annotation's geometries and, for each, the
        /// offset that still places it on the page. GetGeometryFromObsoleteAnnotaion already moves
        /// the geometries stored relative to the header's Left/Top to their page position, so each
        /// offset is none.
        /// </summary>
        public static GeometryGroup GetGeometryFromAnnotaion(Annotation annotation, out List<Point> positions)
        {
            var geometryGroup = new GeometryGroup();
            positions = new List<Point>();
            foreach (var path in annotation.GetGeometryFromObsoleteAnnotaion())
            {
                geometryGroup.Children.Add(path.Data);
                positions.Add(new Point());
            }
            return geometryGroup;
        }
    }
}
