/*
 * A filter item with no members of its own, behaving exactly as its base.
 */
namespace Welletec.Pilot.XpsRender.Annotations.Filter
{
    public class AnnotationBorderFilterItem : AnnotationCommonFilterItem
    {
    }
}
