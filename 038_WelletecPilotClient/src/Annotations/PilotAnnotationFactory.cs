/*
 * Supplies a document preview with the objects that read, save, filter and manage its annotations.
 * Each call builds a fresh object from the stored repository access, dialog service, document and
 * version; nothing made by one call is cached for the next. The full builder and the count builder
 * differ only in their last flag.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Annotations
{
    /// <summary>
    /// The annotations of a Pilot document shown in a preview: they are read from the document's
    /// remarks folders of the given version (AnnotationsBuilder), saved to and deleted from the
    /// database (XpsRenderAnnotationsModifier), and filtered by the shared filter setting
    /// (PilotAnnotationFilterLoader). The manager is 074's AnnotationManager.
    /// </summary>
    internal class PilotAnnotationFactory : IAnnotationFactory
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly DocumentObject _documentObject;
        /// <summary>
        /// The version goes to both builders and to the modifier, so they all read and write the
        /// same version's annotations.
        /// </summary>
        private readonly DateTime _version;

        public PilotAnnotationFactory(IContextWrapper context, IDialogService dialogService, DocumentObject documentObject,
            IChatControlsProvider chatControlsProvider, DateTime version)
        {
            _context = context;
            _dialogService = dialogService;
            _documentObject = documentObject;
            _version = version;
        }

        public IAnnotationManager GetManager(IDocumentViewer documentViewerEx, IAnnotationProxy annotationProxy, IAccessChecker accessChecker,
            DocumentContext context, IAnnotationBuilder builder, ISdkRenderHandler sdkRenderHandler, AnnotationsListContextMenuDirector contextMenuDecorator)
        {
            // Everything is passed straight through; none of the factory's own fields reach the
            // manager.
            return new AnnotationManager(documentViewerEx, annotationProxy, accessChecker, context, builder, sdkRenderHandler, contextMenuDecorator);
        }

        public IXpsRenderAnnotationModifier GetModifier()
        {
            var repository = _context.GetRepository();
            // The repository object is fetched by the document's id at call time, so the modifier
            // works on the current object rather than the DocumentObject held since construction.
            return new XpsRenderAnnotationsModifier(repository, _dialogService.UiThreadDispatcher, repository.GetObject(_documentObject.Id), _version);
        }

        public bool GetFilterLoader(IAnnotationFilters annotationFilterLoaderCallback)
        {
            // Listening starts at once, before the method returns, and the result is always true.
            new PilotAnnotationFilterLoader(_context, _dialogService).StartListening(annotationFilterLoaderCallback);
            return true;
        }

        public IAnnotationBuilder GetBuilder(IOnAnnotationLoadListener listener, IAnnotationProxy annotationProxy, DocumentContext context)
        {
            // The final true is the only difference from GetCountBuilder, which passes false.
            return new AnnotationsBuilder(_context.GetRepository(), _dialogService.UiThreadDispatcher, _documentObject.DObject, listener, _version, true);
        }

        /// <summary>
        /// Counts the annotations without loading their objects.
        /// </summary>
        public IAnnotationBuilder GetCountBuilder(IOnAnnotationLoadListener listener)
        {
            return new AnnotationsBuilder(_context.GetRepository(), _dialogService.UiThreadDispatcher, _documentObject.DObject, listener, _version, false);
        }
    }
}
