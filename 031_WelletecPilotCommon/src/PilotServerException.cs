/*
 * A serializable exception type that carries a message and an optional inner exception through the
 * standard Exception constructors, with no added fields or behaviour.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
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

        public PilotServerException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, so the Serializable attribute on this type
        /// can be used.
        /// </summary>
        protected PilotServerException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
