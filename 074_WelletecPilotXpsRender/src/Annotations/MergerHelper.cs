/*
 * Supplies AnnotationCacher with its snapshot, change-detection and overlap-geometry operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    class MergerHelper : IAnnotationMergerHelper
    {
        public Dictionary<Guid, DateTime> GetAnnotationPair(IEnumerable<Annotation> annotations)
        {
            // ToDictionary throws if two annotations share an id.
            return (annotations.ToDictionary(annotation => annotation.Id, annotation => annotation.LastModificationTime));
        }

        /// <summary>
        /// Keeps only the first child geometry, flattens curves into points and rebuilds them as a
        /// single closed, filled polyline, so overlap tests compare filled outlines.
        /// </summary>
        public Geometry MakeSimpleGeometryFromAnnotation(Annotation annotation)
        {
            List<Point> annotationReltivePositions;
            var geometry = 
                AnnotationsHelper.GetGeometryFromAnnotaion(annotation, out annotationReltivePositions).Children[0];
            var originalPath = new List<Point>();

            foreach (var figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                foreach (var segment in figure.Segments)
                {
                    // The figure's start point is added once per segment, so figures with several
                    // segments repeat it in the path.
                    originalPath.Add(figure.StartPoint);
                    if (segment is LineSegment)
                    {
                        originalPath.Add((segment as LineSegment).Point);
                    }
                    if (segment is PolyLineSegment)
                    {
                        originalPath.AddRange((segment as PolyLineSegment).Points);
                    }
                }
            }

            // The polyline is not stroked; the enclosing figure is closed, so the outline is
            // filled for hit testing.
            var segment1 = new PolyLineSegment(originalPath, false);
            PathFigure pf = new PathFigure(originalPath[0], new List<PathSegment>() { segment1 }, true);
            // The outline is shifted by the first relative position; an empty position list or an
            // empty path throws on index 0.
            return new PathGeometry() { Figures = { pf }, Transform = new TranslateTransform(annotationReltivePositions[0].X, annotationReltivePositions[0].Y) };
        }

        public bool WasChanged(Guid guid, DateTime lastModification, List<Annotation> annotations)
        {
            var annotation = annotations.FirstOrDefault(a => a.Id.Equals(guid));
            // A missing id counts as changed; an equal timestamp counts as unchanged. Example:
            // stored 10:00 with current 10:05 gives true.
            return annotation == null || lastModification < annotation.LastModificationTime;
        }
    }
}
