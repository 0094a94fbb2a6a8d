/*
 * Exception that can carry a process name with its message. The parameterless and message-only
 * constructors set ProcessName to an empty string. The serialization constructor does not restore
 * it, so a deserialized instance has it null.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Common
{
    [Serializable]
    public class ContextException : Exception
    {
        public ContextException()
        {
            ProcessName = string.Empty;
        }
        public ContextException(string message) : base(message)
        {
            ProcessName = string.Empty;
        }
        public ContextException(string message, string processName) : base(message)
        {
            ProcessName = processName;
        }
        protected ContextException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}
        public string ProcessName { get; private set; }
    }
}
