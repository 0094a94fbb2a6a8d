/*
 * Combines annotation control, loaded-count listening and the base handler members with operations
 * to check, add, delete, copy, select and change the state of annotations and their markups, plus
 * access to the builder and worker.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationHandler : IAnnotationControl, ILoadedCountListener, IAnnotationHandlerBase
    {
        bool IsReadOnly { get; set; }
        /// <summary>
        /// The type id is nullable, so the check can be asked without naming a type; what null
        /// yields is left to the implementer.
        /// </summary>
        bool CanAddAnnotation(int? annotationTypeId);
        void DeleteAnnotation(Guid annotationForDeletion);
        AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args);
        /// <summary>
        /// The caller passes the flag saying whether this markup is the last of its annotation on
        /// the page, so the handler need not work that out itself.
        /// </summary>
        void DeleteMarkup(AnnotationContainer markup, bool isLastAnnotationMarkupOnPage);
        event EventHandler OnLoaded;
        List<AnnotationContainerWithAttributes> GetAnnotations();
        void ChangeLineEndings();
        void DeselectAll();
        IAnnotationBuilder AnnotationBuilder { get; }
        void CopyAnnotationToActualVersion(List<AnnotationContainerWithAttributes> annotations);
        bool CanCopy(List<Guid> annotationIds);
        void ShowInActual(Guid annotationId);
        IAnnotationWorker AnnotationWorker { get; }
        void SubscribeAccessChanged(Signatures.IAccessChangedListener listener);
        /// <summary>
        /// Takes a batch of annotation ids, one attribute name and one target state Guid, so
        /// several annotations can be moved to the same state in a single call.
        /// </summary>
        void SetState(Guid[] annotationIds, string attribute, Guid stateTo);
    }
}
