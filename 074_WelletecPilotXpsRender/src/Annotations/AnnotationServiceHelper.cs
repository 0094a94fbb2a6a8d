/*
 * Connects a WPF AnnotationService to the document viewer, builds an annotations store from a
 * document context, and puts markup adorners on the viewer's loaded pages.
 * CreateStoreFromDocumentContext has to run before StartAnnotationService, because starting
 * enables the service on _store.Instance. Starting walks the page views and either refreshes the
 * adorners an annotation markup already has or adds new ones. Stopping disables the service and
 * removes annotation adorners from the shared adorner layer. Repository lookups decide whether an
 * adorner gets full access or access through the proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using ContextDispatcher = Welletec.Pilot.Client.ContextDispatcher;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AnnotationServiceHelper : IAnnotationServiceHelper
    {
        private readonly DocumentViewerEx _documentViewer;
        private readonly AdornerLayer _adornerLayer;
        private readonly IProjectionsRepository _repository;
        private readonly IAnnotationProxy _annotationProxy;
        /// <summary>
        /// Null until CreateStoreFromDocumentContext runs, so GetStore returns null before that.
        /// </summary>
        private AnnotationsStore _store;

        private readonly AnnotationService _annotationService;

        public bool IsAnnotationServiceStarted => _annotationService != null && _annotationService.IsEnabled;

        public AnnotationServiceHelper(DocumentViewerEx documentViewer, AdornerLayer adornerLayer, IAnnotationBuilder builder, IProjectionsRepository repository, IAnnotationProxy annotationProxy)
        {
            _documentViewer = documentViewer;
            _adornerLayer = adornerLayer;
            _repository = repository;
            _annotationProxy = annotationProxy;
            _annotationService = new AnnotationService(documentViewer);
        }

        public IObject GetObject(Guid id)
        {
            var repositoryObject = _repository?.GetObject(id);
            // A repository object that exists but is not yet in the Loaded state is treated the
            // same as a missing one, and so is a null repository.
            if (repositoryObject == null || repositoryObject.DataState != DataState.Loaded)
                return null;
            return repositoryObject;
        }

        public IAnnotationAccess GetAccessForAdorner(AnnotationContainerWithAttributes annotation)
        {
            // Annotations without a loaded repository object get FullAnnotationAccess; the rest
            // get access checked through the annotation proxy.
            if (GetObject(annotation.Id) == null)
                return new FullAnnotationAccess();

            return new AnnotationAccess(annotation, _annotationProxy);
        }

        public ITextSelectionBehavior GetTextSelectionBehavior()
        {
            return _documentViewer.TextSelectionBehavior;
        }

        public AnnotationService GetService()
        {
            return _annotationService;
        }

        public AnnotationsStore GetStore()
        {
            return _store;
        }

        public void CreateStoreFromDocumentContext(DocumentContext context)
        {
            // Each call replaces the previous store, and the store uses a dispatcher built from
            // the viewer's own dispatcher.
            _store = new AnnotationsStore(context, new ContextDispatcher(_documentViewer.Dispatcher));

            // In Turbo render mode, text sticky notes are deleted from the new store right after
            // it is created.
            if (_documentViewer.RenderMode == RenderMode.Turbo)
                RemoveTextStickyNotes();
        }

        public void StartAnnotationService(IEnumerable<AnnotationContainerWithAttributes> newAnnotations,
                                           Dictionary<int, Dictionary<Guid, AnnotationContainerWithAttributes>> pageNumberToAnnotationsMap,
                                           IAnnotationAdornerHelper adornerHelper, IAnnotationChatManager chatManager,
                                           AnnotationsListContextMenuDirector contextMenuDirector)
        {
            // Enabling only when the service is disabled lets Start be called again to refresh
            // adorners.
            if (!_annotationService.IsEnabled)
                _annotationService.Enable(_store.Instance);

            foreach (var pageView in _documentViewer.PageViews)
            {
                // Pages that are not loaded, have no paginator, or have no entry in the map are
                // skipped.
                if (!pageView.IsLoaded)
                    continue;

                if (pageView.DocumentPaginator == null)
                    continue;

                if (!pageNumberToAnnotationsMap.ContainsKey(pageView.PageNumber))
                    continue;

                // Ids come from the page map, but annotation data comes from newAnnotations, so an
                // id that is only in the map adds nothing.
                var currentIds = pageNumberToAnnotationsMap[pageView.PageNumber].Values.Select(x => x.Id).ToArray();
                var addedAdorners = false;
                foreach (var id in currentIds)
                {
                    var annotationWithAttributes = newAnnotations.FirstOrDefault(x => x.Id == id);
                    if (annotationWithAttributes == null)
                        continue;

                    // Only markups on this page are handled. For example, an annotation with
                    // markups on pages 2 and 5 is visited once for each of those page views.
                    foreach (var annotationContainer in annotationWithAttributes
                        .Markups.Where(x => x.PageNumber == pageView.PageNumber).ToArray())
                    {
                        // A markup that already has adorners is updated instead of getting a
                        // duplicate adorner.
                        if (adornerHelper.GetAnnotationAdorners(annotationWithAttributes.Id, annotationContainer.Id).Count > 0)
                        {
                            adornerHelper.UpdateAdorners(annotationWithAttributes, annotationContainer.Id);
                            continue;
                        }

                        adornerHelper.AddMarkupAdorner(pageView, annotationContainer, annotationWithAttributes,
                            GetAccessForAdorner(annotationWithAttributes), contextMenuDirector, false);
                        addedAdorners = true;
                    }
                }
                // The added-adorner notification is raised at most once per page, and only when a
                // new adorner was created there.
                if (addedAdorners)
                    adornerHelper.InvokeOnAdornerAdded();
            }
        }

        public void StopAnnotationService()
        {
            if (IsAnnotationServiceStarted)
            {
                _annotationService.Disable();

                // Adorners are collected first and removed afterwards, because removing them while
                // looping would shift the child indices.
                var adorners = new List<Adorner>();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_adornerLayer); i++)
                {
                    var adorner = VisualTreeHelper.GetChild(_adornerLayer, i) as Adorner;
                    if (adorner == null)
                        continue;
                    if (IsAnnotationAdorner(adorner))
                    {
                        adorners.Add(adorner);
                    }
                }

                foreach (var adorner in adorners)
                {
                    _adornerLayer.Remove(adorner);
                }
            }
        }

        /// <summary>
        /// Erases the adorner of each given annotation id on one page, through the adorner helper.
        /// </summary>
        private void RemoveAdornersOnPage(int pageNumber, IAnnotationAdornerHelper annotationHelper, IEnumerable<Guid> annotationsToErase)
        {
            foreach (var id in annotationsToErase)
            {
                annotationHelper.EraseAnnotationAdorner(id, pageNumber);
            }
        }

        private bool IsAnnotationAdorner(Adorner adorner)
        {
            // Only these three adorner types count as annotation adorners, so other adorners on
            // the layer stay in place.
            return adorner is RedPencilObjectAdorner || adorner is AnnotationAdorner || adorner is RedPencilBoundAdorner;
        }

        private void RemoveTextStickyNotes()
        {
            // Sticky notes are matched by annotation type name. Their ids are copied into a list
            // so the store is not changed while its annotations are being enumerated.
            var ids = _store.Instance.GetAnnotations().Where(annotation => annotation.AnnotationType.Name == "TextStickyNote")
                                    .Select(annotation => annotation.Id).ToList();
            foreach (var id in ids)
            {
                _store.DeleteAnnotation(id);
            }
        }
    }
}
