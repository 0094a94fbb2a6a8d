/*
 * Lets the SDK side supply the adorner drawn for an annotation on a page view, with isMine passed
 * through.
 */
using System.Windows.Controls.Primitives;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Sdk
{
    public interface ISdkRenderHandler
    {
        XpsAnnotationAdorner GetAnnotationAdorner(DocumentPageView adornedElement, AnnotationContainerWithAttributes annotation, bool isMine);
    }
}
