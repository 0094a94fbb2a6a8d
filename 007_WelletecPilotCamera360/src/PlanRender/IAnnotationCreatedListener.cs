/*
 * Is told that an annotation was created; no details are passed.
 */
namespace Welletec.Pilot.Camera360.PlanRender
{
    interface IAnnotationCreatedListener
    {
        void AnnotationCreated();
    }
}
