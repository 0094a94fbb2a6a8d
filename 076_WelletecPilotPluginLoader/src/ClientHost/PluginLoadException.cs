/*
 * Exception raised when plugins fail to load. Because it derives from AggregateException, several
 * load failures can be carried together as inner exceptions. Its constructors only choose which
 * message and inner exceptions go to the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class PluginLoadException : AggregateException
    {
        public PluginLoadException()
        {
        }

        public PluginLoadException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception's own message is reused as the outer message. A null argument
        /// throws NullReferenceException before the base constructor runs.
        /// </summary>
        public PluginLoadException(Exception exception)
            : base(exception.Message, exception)
        {
        }

        public PluginLoadException(string message, IEnumerable<Exception> exceptions) : base(message, exceptions)
        {
        }

        public PluginLoadException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }

        /// <summary>
        /// The message is formatted with the args, and the exception sequence is kept as the
        /// inner exceptions.
        /// </summary>
        public PluginLoadException(string message, IEnumerable<Exception> exceptions, params object[] args) : base(string.Format(message, args), exceptions)
        {
        }

        /// <summary>
        /// This constructor is needed to rebuild the exception during serialization, which the
        /// Serializable attribute allows.
        /// </summary>
        protected PluginLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
