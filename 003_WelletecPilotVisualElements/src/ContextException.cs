/*
 * An exception that carries the name of the context it concerns; each constructor stores that name
 * in ContextName, and one builds the message with string.Format.
 */
using System;

namespace Welletec.Pilot.VisualElements
{
    public class ContextException : Exception
    {
        public ContextException(string message, string contextName)
            : base(message)
        {
            ContextName = contextName;
        }

        /// <summary>
        /// The message is a composite format string filled from args, so a format item with no
        /// matching argument makes this constructor throw FormatException.
        /// </summary>
        public ContextException(string message, string contextName, params object[] args)
            : base(string.Format(message, args))
        {
            ContextName = contextName;
        }

        public ContextException(string message, string contextName, Exception inner)
            : base(message, inner)
        {
            ContextName = contextName;
        }

        public string ContextName { get; private set; }
    }
}
