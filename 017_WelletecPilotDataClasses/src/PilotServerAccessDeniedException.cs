/*
 * Signals a rights failure as a PilotServerException, so handlers for that base type catch it too;
 * every constructor only forwards to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The user lacks the rights for the requested object or operation.
    /// </summary>
    [Serializable]
    public class PilotServerAccessDeniedException : PilotServerException
    {
        public PilotServerAccessDeniedException()
        {
        }

        public PilotServerAccessDeniedException(string message) : base(message)
        {
        }

        public PilotServerAccessDeniedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets runtime serialization rebuild the exception from SerializationInfo, as a
        /// [Serializable] exception needs.
        /// </summary>
        protected PilotServerAccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
