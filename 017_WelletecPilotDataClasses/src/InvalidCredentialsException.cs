using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The login or password is wrong or empty. Sent to the client as PilotSecurityAccessDeniedException.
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
