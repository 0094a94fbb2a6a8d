using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Base of the adorners add-ins draw over an annotated page: it adorns the page view and shows
    /// one element, the derived adorner's first visual child.
    /// </summary>
    public abstract class XpsAnnotationAdorner : Adorner
    {
        protected XpsAnnotationAdorner(DocumentPageView adornedElement, XpsAnnotation annotation)
            : base(adornedElement)
        {
        }

        protected override int VisualChildrenCount => 1;
    }
}
