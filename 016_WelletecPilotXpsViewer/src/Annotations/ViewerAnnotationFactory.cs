using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsViewer.Annotations
{
    /// <summary>
    /// The viewer's annotations: changes go to the file saver, which writes them into the
    /// document's annotation part when it is saved. The viewer reads none back (no builder, no
    /// filters). The manager is 074's AnnotationManager; AnnotationHandler asks
    /// for it only once a builder is given.
    /// </summary>
    internal class ViewerAnnotationFactory : IAnnotationFactory
    {
        private readonly IFileSaver _fileSaver;
        private readonly IDialogService _dialogService;

        public ViewerAnnotationFactory(IFileSaver fileSaver, IDialogService dialogService)
        {
            _fileSaver = fileSaver;
            _dialogService = dialogService;
        }

        public IAnnotationManager GetManager(IDocumentViewer documentViewerEx, IAnnotationProxy annotationProxy, IAccessChecker accessChecker,
            DocumentContext context, IAnnotationBuilder builder, ISdkRenderHandler sdkRenderHandler, AnnotationsListContextMenuDirector contextMenuDecorator)
        {
            return new AnnotationManager(documentViewerEx, annotationProxy, accessChecker, context, builder, sdkRenderHandler, contextMenuDecorator);
        }

        public IXpsRenderAnnotationModifier GetModifier()
        {
            return new ViewerXpsRenderAnnotationModifier(_fileSaver);
        }

        public bool GetFilterLoader(IAnnotationFilters annotationFilterLoaderCallback)
        {
            return false;
        }

        public IAnnotationBuilder GetBuilder(IOnAnnotationLoadListener listener, IAnnotationProxy annotationProxy, DocumentContext context)
        {
            return null;
        }

        public IAnnotationBuilder GetCountBuilder(IOnAnnotationLoadListener listener)
        {
            return null;
        }

        private class ViewerXpsRenderAnnotationModifier : IXpsRenderAnnotationModifier
        {
            private readonly IFileSaver _fileSaver;

            public ViewerXpsRenderAnnotationModifier(IFileSaver fileSaver)
            {
                _fileSaver = fileSaver;
            }

            public void SaveToDb(IEnumerable<AnnotationContainerWithAttributes> annotations)
            {
                _fileSaver.SaveAnnotations(annotations);
            }

            public void DeleteFromDb(Guid annotationId, IAnnotationProxy annotationProxy)
            {
                _fileSaver.DeleteAnnotation(annotationId);
            }

            /// <summary>
            /// The viewer holds one version of a document: there is none to copy to.
            /// </summary>
            public void CopyAnnotations(IEnumerable<Tuple<AnnotationContainerWithAttributes, bool>> annotations, DateTime? versionUtc = null)
            {
            }
        }
    }
}
