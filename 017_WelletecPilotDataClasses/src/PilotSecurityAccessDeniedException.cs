using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Authentication or authorisation of a client failed. An inner exception of the same type, if any,
    /// is the reason that may be shown to the client (the outer one is only logged).
    /// </summary>
    [Serializable]
    public class PilotSecurityAccessDeniedException : PilotServerException
    {
        public PilotSecurityAccessDeniedException()
        {
        }

        public PilotSecurityAccessDeniedException(string message) : base(message)
        {
        }

        public PilotSecurityAccessDeniedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PilotSecurityAccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
