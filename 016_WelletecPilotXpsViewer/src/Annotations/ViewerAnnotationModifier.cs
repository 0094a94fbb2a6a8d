/*
 * Passes annotation edits from the viewer to two collaborators: every save or delete goes to the
 * file saver, and a saved or deleted chat message is then also passed on to the annotation
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;

namespace Welletec.Pilot.XpsViewer.Annotations
{
    class ViewerAnnotationModifier : IAnnotationModifier
    {
        /// <summary>
        /// Receives every save and delete; the annotation manager is used only when a chat message
        /// changes.
        /// </summary>
        private readonly IFileSaver _fileSaver;
        private readonly IAnnotationManager _annotationManager;

        public ViewerAnnotationModifier(IFileSaver fileSaver, IAnnotationManager annotationManager)
        {
            _fileSaver = fileSaver;
            _annotationManager = annotationManager;
        }

        public void SaveToDb(IEnumerable<Annotation> annotations)
        {
            _fileSaver.SaveAnnotations(annotations);
        }

        public void SaveMessage(DAnnotationMessage annotationMessage)
        {
            _fileSaver.SaveMessage(annotationMessage);
            // Called after the save, so the manager refreshes its chat messages once the saver
            // already holds the new one.
            _annotationManager.UpdateChatMessages();
        }

        public void DeleteMessage(Guid messageGuid)
        {
            _fileSaver.DeleteMessage(messageGuid);
            // The manager then removes the same message, found by the same Guid, after the saver
            // has deleted it.
            _annotationManager.DeleteAnnotationMessage(messageGuid);
        }

        public void DeleteFromDb(Annotation annotation)
        {
            _fileSaver.DeleteAnnotation(annotation);
        }

        public void DeleteAllMessagesFromAnnotation(Annotation annotation)
        {
            // Only the annotation's Id is passed on, so annotation must not be null.
            _fileSaver.DeleteAllMessagesFromAnnotation(annotation.Id);
        }

        public void CopyAnnotations(IEnumerable<Annotation> annotations)
        {
        }
    }
}
