/*
 * Exception type for updater failures, carrying the usual exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Updater.Interface
{
    public class PilotUpdaterException : Exception
    {
        public PilotUpdaterException()
        {
        }

        public PilotUpdaterException(string message) : base(message)
        {
        }

        /// <summary>
        /// Runs message through string.Format with args, so placeholders in message must match args
        /// or a FormatException is thrown instead.
        /// </summary>
        public PilotUpdaterException(string message, params object[] args)
            : base(string.Format(message, args))
        {
        }

        public PilotUpdaterException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, used when the exception is deserialized.
        /// </summary>
        protected PilotUpdaterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
