/*
 * Contract for managing adorners on document pages. Adorners are added per annotation or per
 * markup on a DocumentPageView, looked up by annotation and an optional markup id, then selected,
 * deselected, updated, erased or deleted. New unsaved adorners can be removed on cancel. It is
 * disposable, and it also acts as an IAdornersSource for the add event and selection changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public interface IAnnotationAdornerHelper : IDisposable, IAdornersSource
    {
        bool IsSelectedAnnotationInEditMode { get; }
        bool IsSelectedMarkupOpen { get; }
        void SetBuilder(IAnnotationBuilder store);
        /// <summary>
        /// Returns a List, so one call can yield several adorners for a single annotation on the
        /// page.
        /// </summary>
        List<Adorner> AddAnnotationAdorner(DocumentPageView page, AnnotationContainerWithAttributes annotation, 
            IAnnotationAccess access, AnnotationsListContextMenuDirector contextMenuDecorator);
        /// <summary>
        /// Returns an array, unlike the List from AddAnnotationAdorner; populateAllMarkups is the
        /// caller's choice passed straight in.
        /// </summary>
        Adorner[] AddMarkupAdorner(DocumentPageView page, AnnotationContainer markup, AnnotationContainerWithAttributes annotation, 
            IAnnotationAccess access, AnnotationsListContextMenuDirector contextMenuDecorator, bool populateAllMarkups);
        /// <summary>
        /// markupId is optional and defaults to null; the result is a read-only list of markup
        /// adorners.
        /// </summary>
        IReadOnlyList<IMarkupAnnotationAdorner> GetAnnotationAdorners(Guid annotationId, int? markupId = null);
        /// <summary>
        /// The two flags let the caller decide whether selecting opens a popup and whether the view
        /// may move to the page.
        /// </summary>
        void SelectAnnotation(Guid annotationId, int markupId, bool openPopup, bool suppressPageNavigation);
        void SelectMarkup(AnnotationContainer markup, bool openPopup, bool suppressPageNavigation);
        void SelectNewAnnotationAdorner(AnnotationAdorner adorner);
        /// <summary>
        /// Both selected ids are nullable.
        /// </summary>
        Guid? SelectedAnnotationAdornerId { get; }
        int? SelectedAnnotationAdornerMarkupId { get; }
        void DeselectAdorners();
        void RemoveNewAdornersOnCancel();
        void Clear();
        /// <summary>
        /// markupId is optional and defaults to null, the same as in GetAnnotationAdorners.
        /// </summary>
        void UpdateAdorners(AnnotationContainerWithAttributes annotation, int? markupId = null);
        void AddAnnotationBound(DocumentPageView page, RedPencilObjectAdorner redPencil);
        event EventHandler AnnotationDeleteEvent;
        void DeleteAnnotationAdorner(Guid id);
        void DeleteMarkupAdorner(AnnotationContainer markup);
        /// <summary>
        /// The page number is nullable, so an adorner can be erased without naming a page.
        /// </summary>
        void EraseAnnotationAdorner(Guid id, int? pageNumber);
        void ChangeLineEndings();
        void DeselectAll();
    }
}
