/*
 * Exception type for failures in the external-task layer. The wrappers here throw it around
 * lower-level errors and keep only the original message text.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExternalTasks
{
    [Serializable]
    class ExternalTaskException : PilotServerException
    {
        public ExternalTaskException() { }
        public ExternalTaskException(string message) : base(message) { }
        public ExternalTaskException(string message, Exception inner) : base(message, inner) { }
        public ExternalTaskException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
