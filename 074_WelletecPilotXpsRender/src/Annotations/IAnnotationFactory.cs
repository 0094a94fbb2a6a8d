/*
 * Creates the annotation parts a viewer needs. These are a manager wired to the viewer, proxy,
 * access checker, context, builder, render handler and menu director, plus a modifier and a filter
 * loader. It also makes two kinds of builder: a full one that takes the proxy and context, and a
 * count builder that takes only the load listener.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationFactory
    {
        IAnnotationManager GetManager(IDocumentViewer documentViewerEx, IAnnotationProxy annotationProxy, IAccessChecker accessChecker, DocumentContext context, IAnnotationBuilder builder, ISdkRenderHandler sdkRenderHandler, AnnotationsListContextMenuDirector contextMenuDecorator);
        IXpsRenderAnnotationModifier GetModifier();
        bool GetFilterLoader(IAnnotationFilters annotationFilterLoaderCallback);
        IAnnotationBuilder GetBuilder(IOnAnnotationLoadListener listener, IAnnotationProxy annotationProxy, DocumentContext context);
        IAnnotationBuilder GetCountBuilder(IOnAnnotationLoadListener listener);
    }
}
