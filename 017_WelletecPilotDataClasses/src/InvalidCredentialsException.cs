using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The login or password given is empty, malformed or wrong. Handlers of
    /// PilotSecurityAccessDeniedException catch it too.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsException : PilotSecurityAccessDeniedException
    {
        public InvalidCredentialsException()
        {
        }

        public InvalidCredentialsException(string message) : base(message)
        {
        }

        public InvalidCredentialsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
