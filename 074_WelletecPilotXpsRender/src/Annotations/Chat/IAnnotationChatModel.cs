/*
 * Contract for one annotation's chat model, with a settable annotation, a read-only flag, an
 * edit-mode switch that takes a message time, and an update event.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public interface IAnnotationChatModel
    {
        void SetEditMode(bool isEditMode, DateTime messageTime);
        bool IsReadOnly { get; }
        AnnotationContainerWithAttributes Annotation { get; set; }
        event EventHandler OnUpdateMessages;
    }
}
