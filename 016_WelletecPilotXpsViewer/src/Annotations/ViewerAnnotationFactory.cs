using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The viewer's annotations: the builder reads those of the document's annotation part, the
    /// manager is 074's AnnotationManager; changes go to the file saver (an annotation added or
    /// changed on the manager, one deleted with its messages), which writes them into that part
    /// when the document is saved. The viewer has no filters.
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
            var manager = new AnnotationManager(documentViewerEx, annotationProxy, accessChecker, context, builder, sdkRenderHandler, contextMenuDecorator);
            var saved = new HashSet<Guid>();
            manager.AnnotationAddedOrModified += (sender, args) =>
            {
                var annotations = manager.GetAnnotations();
                saved.UnionWith(annotations.Select(a => a.Id));
                _fileSaver.SaveAnnotations(annotations);
            };
            // The event names no annotation: those saved or read that the manager no longer
            // holds were deleted (an adorner's delete reaches no modifier).
            manager.AnnotationDeleted += (sender, args) =>
            {
                var shown = manager.GetAnnotations().Select(a => a.Id);
                foreach (var id in saved.Concat(builder.GetAnnotations().Select(a => a.Id)).Except(shown).ToList())
                {
                    saved.Remove(id);
                    _fileSaver.DeleteAnnotation(id);
                    _fileSaver.DeleteAllMessagesFromAnnotation(id);
                }
            };
            return manager;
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
            // A document that is no XPS package (an image the viewer opened as PDF) has no
            // annotation part to read or write: it gets no annotations.
            if (!context.GetStream(DocumentUsageArea.Original).CreateMemoryStream().IsValidXps())
                return null;
            return new ViewerAnnotationBuilder(listener, context);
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
                _fileSaver.DeleteAllMessagesFromAnnotation(annotationId);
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
