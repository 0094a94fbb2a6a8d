using System;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// One row of the annotations list as the list's view model hands it out (its selection, the
    /// provider's collection): the annotation it stands for.
    /// </summary>
    public class AnnotationDisplayParam
    {
        public AnnotationDisplayParam(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }
}
