/*
 * Returns the adorner that draws an XPS annotation on a page view. The isMine flag is passed in.
 */
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.SDK
{
    public interface IXpsAnnotationHandler
    {
        XpsAnnotationAdorner GetAnnotationAdorner(DocumentPageView adornedElement, XpsAnnotation annotation, bool isMine);
    }
}
