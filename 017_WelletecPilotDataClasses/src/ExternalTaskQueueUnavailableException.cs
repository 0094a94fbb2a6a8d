/*
 * Server exception with a fixed message and an optional inner exception; the protected constructor
 * rebuilds it from serialization data when a [Serializable] exception is deserialized.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public class ExternalTaskQueueUnavailableException : PilotServerException
    {
        public ExternalTaskQueueUnavailableException(Exception inner = null)
            : base("External task queue is unavailable.", inner)
        {
        }

        protected ExternalTaskQueueUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
