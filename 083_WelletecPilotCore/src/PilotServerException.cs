/*
 * Exception types for server failures; the offline type derives from the base type, so a handler
 * that catches PilotServerException also catches offline errors.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Core
{
    [Serializable]
    public class PilotServerException : Exception
    {
        public PilotServerException()
        {
        }

        public PilotServerException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message goes through string.Format, so ("Port {0} closed", 80) gives "Port 80
        /// closed"; a lone string binds to the plain-message overload instead, and a string plus an
        /// Exception binds to the inner-exception overload.
        /// </summary>
        public PilotServerException(string message, params object[] args) : 
            base(string.Format(message, args))
        {
        }

        public PilotServerException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This constructor rebuilds the exception when a serialized instance is deserialized.
        /// </summary>
        protected PilotServerException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
    }

    [Serializable]
    public class PilotServerOfflineException : PilotServerException
    {
        public PilotServerOfflineException()
        {
        }

        public PilotServerOfflineException(string message) : base(message)
        {
        }

        public PilotServerOfflineException(string message, params object[] args) :
            base(string.Format(message, args))
        {
        }

        protected PilotServerOfflineException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
