/*
 * Two indicator states: no annotations, or annotations present.
 */
namespace Welletec.Pilot.Client.Controls.AnnotationsIndicator
{
    public enum AnnotationIndicatorState
    {
        None,
        HasAnnotations
    }
}
