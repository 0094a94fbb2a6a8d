using System;
using System.Collections.Generic;
using System.Windows.Annotations;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// One entry of the merged annotations (AnnotationMerger): the annotation that stands for the
    /// entry and the ids of the annotations merged into it (red pencil strokes of one author that
    /// touch it); an annotation that is not merged has none.
    /// </summary>
    public class AnnotationInfo
    {
        public AnnotationInfo(Annotation annotation)
        {
            Annotation = annotation;
            AdjacentAnnotationsIds = new List<Guid>();
        }

        public Annotation Annotation { get; }

        public List<Guid> AdjacentAnnotationsIds { get; }
    }
}
