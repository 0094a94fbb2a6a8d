/*
 * Lets an implementation receive the annotation builder it should work through.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationBuilderBasedProxy
    {
        void SetBuilder(IAnnotationBuilder builder);
    }
}
