/*
 * Pilot-specific ContextException with constructors for a plain message or a message plus process.
 * Further variants build the message with string.Format before passing it on.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Common
{
    [Serializable]
    public class PilotException : ContextException
    {
        public PilotException()
        {
        }

        public PilotException(string message) : base(message)
        {
        }

        public PilotException(string message, string process) : base(message, process)
        {
        }

        /// <summary>
        /// A call with a message and exactly one string argument binds to the (message, process)
        /// overload, not this one, so no formatting happens then; string.Format throws if
        /// placeholders exceed the arguments.
        /// </summary>
        public PilotException(string message, params object[] args) : base(string.Format(message, args))
        {
        }

        public PilotException(string message, string process, params object[] args) : base(string.Format(message, args), process)
        {
        }

        protected PilotException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
