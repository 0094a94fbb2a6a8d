using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The object a chat message relates to does not exist. Not derived from PilotServerNotFoundException,
    /// so it reaches the client as its own type.
    /// </summary>
    [Serializable]
    public class PilotServerRelatedChatObjectNotFoundException : PilotServerException
    {
        public PilotServerRelatedChatObjectNotFoundException()
        {
        }

        public PilotServerRelatedChatObjectNotFoundException(string message) : base(message)
        {
        }

        public PilotServerRelatedChatObjectNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PilotServerRelatedChatObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
