/*
 * Helpers for comparing drawn page content. GetPagePaths collects every Path on a FixedPage,
 * including those inside nested canvases, and pairs each with the render transforms of its
 * ancestors. GetSimplifyGeometry flattens those geometries into point lists, optionally limited to
 * a selection. GetDiffWithTolerance returns the geometries that have no matching counterpart
 * nearby in a quad tree, while RemoveSameRects and UnionRectsForScrollBar tidy rectangle lists by
 * dropping duplicates and merging overlapping neighbours.
 */
using System.Windows;
using Welletec.Pilot.DocumentComparer.DataStructures;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Windows.Documents;
using System.Windows.Shapes;


namespace Welletec.Pilot.DocumentComparer
{
    internal static class Utils
    {
        /// <summary>
        /// Walks up the logical parents until it reaches the FixedPage or an element with no
        /// parent, composing each RenderTransform; within the group the element's own transform
        /// comes first and the ancestors' transforms follow outward.
        /// </summary>
        public static Transform GetFullRenderTransform(FrameworkElement element)
        {
            if (element.Parent == null || element.Parent is FixedPage)
                return element.RenderTransform;

            var parent = element.Parent as FrameworkElement;
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(element.RenderTransform);
            transformGroup.Children.Add(GetFullRenderTransform(parent));
            return transformGroup;
        }

        private static List<T> FindElementsOnCanvas<T>(Canvas canvas)
        {
            return GetElements<T>(canvas.Children);
        }
        
        public static HashSet<ProtoGeometry> GetPagePaths(DocumentPage documentPageView)
        {
            // A page whose visual is not a FixedPage yields an empty set rather than an error.
            if (!(documentPageView.Visual is FixedPage fixedPageVisual)) 
                return new HashSet<ProtoGeometry>();

            return new HashSet<ProtoGeometry>(
                GetElements<Path>(fixedPageVisual.Children)
                    .Select(g => new ProtoGeometry(GetFullRenderTransform(g), g)));
        }

        /// <summary>
        /// Recurses only into Canvas children, via FindElementsOnCanvas, so elements inside other
        /// panel types are not gathered; direct matches come before nested ones.
        /// </summary>
        private static List<T> GetElements<T>(UIElementCollection collections)
        {
            var elements = collections.OfType<T>().ToList();

            foreach (var c in collections.OfType<Canvas>())
            {
                elements.AddRange(FindElementsOnCanvas<T>(c));
            }

            return elements;
        }

        public static GeometryGroup GetDiffWithTolerance(List<ProtoGeometryEx> list1, 
            QuadTree<ProtoGeometryEx> tree)
        {
            var geometryGroup = new GeometryGroup();
            
            foreach (var current in list1)
            {
                var geometry = current.PathGeometry;

                // The search window is the bounds grown by 8 units on each side, e.g. bounds
                // (10,10)-(20,20) search (2,2)-(28,28), so slightly shifted counterparts still
                // turn up.
                var topLeft = new Point(
                    geometry.Bounds.TopLeft.X - 8,
                    geometry.Bounds.TopLeft.Y - 8);
                var bottomRight = new Point(
                    geometry.Bounds.BottomRight.X + 8,
                    geometry.Bounds.BottomRight.Y + 8);

                var sameGeometry = tree.RangeSearch(new DataStructures.Rectangle(topLeft, bottomRight))
                    .ToArray();

                // A geometry goes into the result only when no candidate in that window passes
                // Equality, so the group holds the unmatched shapes of list1.
                var equalGeometry = sameGeometry.FirstOrDefault(
                    geometryEx => geometryEx.Item2.Equality(current));

                if (equalGeometry == null)
                {
                    geometryGroup.Children.Add(geometry);
                }
            }

            // Freezing makes the group read-only, which WPF also requires before it can be shared
            // across threads.
            geometryGroup.Freeze();

            return geometryGroup;
        }
        
        public static HashSet<ProtoGeometryEx> GetSimplifyGeometry<T>(IEnumerable<T> set, Rect selectedRect) where T : ProtoGeometry
        {
            var result = new HashSet<ProtoGeometryEx>();
            foreach (var protoGeometry in set)
            {
                var pointList = new List<Point>();

                var flattenedPathGeometry = protoGeometry.PathGeometry.GetFlattenedPathGeometry();

                foreach (var figure in flattenedPathGeometry.Figures)
                {
                    foreach (var segment in figure.Segments)
                    {
                        // Each segment's points start from the figure's start point, not from the
                        // end of the previous segment; segments other than lines and polylines
                        // contribute only that point.
                        var tempList = new List<Point>
                        {
                            figure.StartPoint
                        };

                        if (segment is LineSegment line)
                        {
                            tempList.Add(line.Point);
                        }

                        if (segment is PolyLineSegment poly)
                        {
                            tempList.AddRange(poly.Points);
                        }

                        // With an empty selection every segment is kept; otherwise a segment is
                        // kept whole if any one of its points lies inside selectedRect.
                        if (selectedRect.IsEmpty)
                        {
                            pointList.AddRange(tempList);
                        }

                        if (!selectedRect.IsEmpty)
                        {
                            if (tempList.Any(point => selectedRect.Contains(point)))
                            {
                                pointList.AddRange(tempList);
                            }
                        }
                    }
                }

                // Geometries with no points left after filtering are left out of the result.
                if (pointList.Any())
                {
                    var proto = new ProtoGeometryEx(protoGeometry, flattenedPathGeometry);
                    proto.SetPoints(pointList, 8);
                    result.Add(proto);
                }
            }

            return result;
        }
        
        public static List<Rect> RemoveSameRects(List<Rect> inputList)
        {
            var listOfUniqueRect = new List<Rect>();

            // Keeps the first copy of each rectangle in input order, comparing by Rect value
            // equality.
            foreach (var rect in inputList)
            {
                if (!listOfUniqueRect.Contains(rect))
                {
                    listOfUniqueRect.Add(rect);
                }
            }

            return listOfUniqueRect;
        }

        /// <summary>
        /// Merges only adjacent entries, so overlapping rectangles separated by a non-overlapping
        /// one stay apart and input order matters. For example, (0,0,10,10), (5,5,10,10),
        /// (30,30,5,5) give (0,0,15,15) and (30,30,5,5). An empty input returns an empty list.
        /// </summary>
        public static List<Rect> UnionRectsForScrollBar(List<Rect> inputList)
        {
            var unionRectList = new List<Rect>();

            var rectUnion = Rect.Empty;
            for (var i = 0; i < inputList.Count; i++)
            {
                var rect = inputList[i];

                if (rectUnion.Equals(Rect.Empty))
                {
                    rectUnion = rect;
                }

                if (i + 1 == inputList.Count)
                {
                    unionRectList.Add(rectUnion);
                    break;
                }

                var nextRect = inputList[i + 1];
                if (rectUnion.IntersectsWith(nextRect))
                {
                    // Rect is a struct and Union changes it in place, so the running union grows
                    // without reassignment.
                    rectUnion.Union(nextRect);
                }
                else
                {
                    unionRectList.Add(rectUnion);
                    // Resetting to Empty makes the next pass start a new union from the next
                    // rectangle.
                    rectUnion = Rect.Empty;
                }
            }

            return unionRectList;
        }
    }
}
