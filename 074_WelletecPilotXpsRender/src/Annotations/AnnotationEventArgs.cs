using System;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// Raised by the annotation manager (IAnnotationManagerListener) when an annotation is added,
    /// modified or deleted. No handler in the source reads anything from it beyond the event
    /// itself, so it carries nothing more.
    /// </summary>
    public class AnnotationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised by the annotation manager when its collection of annotations changed as a whole;
    /// like AnnotationEventArgs it carries nothing more.
    /// </summary>
    public class AnnotationUpdatedEventArgs : EventArgs
    {
    }
}
