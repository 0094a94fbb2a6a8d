/*
 * Adapts SDK annotation handlers to the renderer: the annotation is offered to the handlers in
 * order and the first non-null adorner is returned, or null when none gives one.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.Client.Xps
{
    public class XpsAnnotationHandlerAggregator : Welletec.Pilot.XpsRender.Sdk.ISdkRenderHandler
    {
        private readonly IEnumerable<IXpsAnnotationHandler> _handlers;

        public XpsAnnotationHandlerAggregator(IEnumerable<IXpsAnnotationHandler> handlers)
        {
            _handlers = handlers;
        }

        public XpsAnnotationAdorner GetAnnotationAdorner(DocumentPageView adornedElement,
            AnnotationContainerWithAttributes annotation, bool isMine)
        {
            foreach (var h in _handlers)
            {
                // The annotation is converted again for each handler tried.
                var adorner = h.GetAnnotationAdorner(adornedElement, annotation.ToSdkAnnotation(), isMine);
                if (adorner != null)
                    return adorner;
            }
            return null;
        }
    }
}
