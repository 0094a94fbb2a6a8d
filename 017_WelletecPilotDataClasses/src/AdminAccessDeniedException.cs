/*
 * Exception a server operation throws when the administrator lacks the required admin rights. Each
 * constructor only passes its arguments to PilotServerException.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The administrator lacks the access rights (AdminAccess) the operation requires.
    /// </summary>
    [Serializable]
    public class AdminAccessDeniedException : PilotServerException
    {
        public AdminAccessDeniedException()
        {
        }

        public AdminAccessDeniedException(string message) : base(message)
        {
        }

        public AdminAccessDeniedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization calls this to rebuild the exception from stored data; the base constructor
        /// restores the base state.
        /// </summary>
        protected AdminAccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
