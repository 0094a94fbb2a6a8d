/*
 * Extends the load listener with one extra call, AnnotationLoadCompleted, which takes no data.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IFiniteAnnotationLoadListener : IOnAnnotationLoadListener
    {
        void AnnotationLoadCompleted();
    }
}
