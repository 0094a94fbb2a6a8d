/*
 * Exception type for failures in external task handling, derived from PilotServerException; each
 * constructor only passes its arguments to the base, including the one used for serialization.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExternalTasks
{
    [Serializable]
    class ExternalTaskException : PilotServerException
    {
        public ExternalTaskException()
        {
        }

        public ExternalTaskException(string message) : base(message)
        {
        }

        public ExternalTaskException(string message, Exception inner) : base(message, inner)
        {
        }

        public ExternalTaskException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
