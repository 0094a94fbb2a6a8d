/*
 * Contract for running annotation display over a document: starting and disabling the annotation
 * service, building the annotation collection, creating, updating and deleting markups, and
 * erasing annotations. It also exposes the adorner and service helpers and the chat manager.
 * Through IAnnotationManagerListener it carries the change events and the current selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationManager : IAnnotationManagerListener
    {
        /// <summary>
        /// Two overloads: one starts the service with the annotations to show, the other takes
        /// none.
        /// </summary>
        void StartAnnotationService(IEnumerable<AnnotationContainerWithAttributes> newAnnotations);
        void StartAnnotationService();
        void DisableAnnotation();
        void MakeAnnotationCollection(IEnumerable<AnnotationContainerWithAttributes> newAnnotations);
        AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args);
        void DeleteMarkup(AnnotationContainer markup, bool isLastAnnotationMarkupOnPage);
        void ClearUnsavedMarkups();
        /// <summary>
        /// The page number is nullable, so the caller can pass null when no page entry is named for
        /// removal from the page map.
        /// </summary>
        void UpdateAdornersOnMarkupPageChanged(AnnotationContainerWithAttributes annotation, AnnotationContainer markup, int? pageNumberToRemoveFromDictionary);
        void UpdateAnnotationInDictionary(AnnotationContainer markup);
        /// <summary>
        /// Builds a markup from a freehand path drawn on the given page view and marks it with the
        /// remark type id.
        /// </summary>
        AnnotationContainer CreateRedPencilAnnotation(DocumentPageView page, AddedPathEventArgs addedPathEventArgs, int remarkTypeId);
        IAnnotationAdornerHelper GetAddornerHelper();
        IAnnotationServiceHelper GetServiceHelper();
        void Clear();
        List<AnnotationContainerWithAttributes> GetAnnotations();
        IAnnotationChatManager ChatManager { get; }
        void DeleteAnnotation(Guid annotationForDeletion);
        /// <summary>
        /// Takes a collection of ids, so several annotations are erased in one call.
        /// </summary>
        void EraseAnnotation(ICollection<Guid> annotationsToErase);
        (DocumentPageView page, Point point)? GetNewAnnotationForPointPosition();
    }
}
