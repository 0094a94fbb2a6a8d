/*
 * A serializable subtype of PilotServerException with no extra state, so a handler catching
 * PilotServerException also catches it, while callers can still catch this case alone.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public class PilotServerOfflineException : PilotServerException
    {
        public PilotServerOfflineException()
        {
        }

        public PilotServerOfflineException(string message) : base(message)
        {
        }

        public PilotServerOfflineException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that passes the stored state up to the base class, so the
        /// type can be deserialized.
        /// </summary>
        protected PilotServerOfflineException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
