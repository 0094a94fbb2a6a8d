/*
 * Derives from PilotSecurityAccessDeniedException, so any handler catching that base also catches
 * this exception; it is marked serializable and adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The server's authentication mode does not allow this way of logging in.
    /// </summary>
    [Serializable]
    public class AuthenticationModeForbiddenException : PilotSecurityAccessDeniedException
    {
        public AuthenticationModeForbiddenException()
        {
        }

        public AuthenticationModeForbiddenException(string message) : base(message)
        {
        }

        public AuthenticationModeForbiddenException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization; all stored data is restored by the base
        /// constructor.
        /// </summary>
        protected AuthenticationModeForbiddenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
