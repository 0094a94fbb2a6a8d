using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Raised when authentication is refused (wrong credentials, unknown account, failed single
    /// sign-on). The more specific login failures derive from it, and the server sends them to
    /// clients as this type.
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
