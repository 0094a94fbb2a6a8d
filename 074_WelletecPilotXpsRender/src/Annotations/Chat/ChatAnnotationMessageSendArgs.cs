/*
 * Event arguments for sending a chat annotation message. Each constructor fills only one property,
 * either the message id or the message object, and leaves the other at its default.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public class ChatAnnotationMessageSendArgs : EventArgs
    {
        public Guid MessageGuid { get; private set; }

        public DAnnotationMessage AnnotationMessage { get; private set; }

        public ChatAnnotationMessageSendArgs(Guid messageGuid)
        {
            MessageGuid = messageGuid;
        }

        public ChatAnnotationMessageSendArgs(DAnnotationMessage annotationMessage)
        {
            AnnotationMessage = annotationMessage;
        }
    }
}
