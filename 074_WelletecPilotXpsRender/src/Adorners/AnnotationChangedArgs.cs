/*
 * Event data carrying the annotation that AnnotationAdorner reports as changed or dragged.
 */
using System;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Adorners
{
    public class AnnotationChangedArgs: EventArgs
    {
        public AnnotationChangedArgs(AnnotationContainerWithAttributes annotation)
        {
            Annotation = annotation;
        }

        public AnnotationContainerWithAttributes Annotation { get; }
    }
}
