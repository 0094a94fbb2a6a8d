/*
 * Serializable exception type on top of ContextException, with optional process text and
 * format-string constructors.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core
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
        /// Formats the message with string.Format first. A call with exactly two strings binds to
        /// the process overload instead of this one.
        /// </summary>
        public PilotException(string message, params object[] args)
            : this(string.Format(message, args))
        {
        }

        public PilotException(string message, string process, params object[] args)
            : this(string.Format(message, args), process)
        {
        }

        /// <summary>
        /// Needed so the Serializable exception can be rebuilt during deserialization.
        /// </summary>
        protected PilotException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
