/*
 * Exposes a preview's annotations tab view model through one read-only property.
 */
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IDocumentPreview
    {
        AnnotationsTabViewModel AnnotationViewModel { get; }
    }
}
