/*
 * Adapts the XPS viewer's render-handler callback to an SDK-level annotation handler. Each adorner
 * request goes to the handler given at construction, with the annotation converted by
 * ToSdkAnnotation, so that handler decides which adorner is drawn.
 */
using System.Windows.Controls.Primitives;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Sdk;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Обертка для обработки событий комментирования в окне просмотра xps.
    /// </summary>
    internal class AnnotationCallbackWrapper : ISdkRenderHandler
    {
        private readonly IXpsAnnotationHandler _annotationHandler;

        public AnnotationCallbackWrapper(IXpsAnnotationHandler annotationHandler)
        {
            _annotationHandler = annotationHandler;
        }

        public XpsAnnotationAdorner GetAnnotationAdorner(DocumentPageView adornedElement, AnnotationContainerWithAttributes annotation, bool canEditPlacement)
        {
            // The page view and the placement flag pass through unchanged; only the annotation is
            // converted to its SDK form.
            return _annotationHandler.GetAnnotationAdorner(adornedElement, annotation.ToSdkAnnotation(), canEditPlacement);
        }
    }
}
