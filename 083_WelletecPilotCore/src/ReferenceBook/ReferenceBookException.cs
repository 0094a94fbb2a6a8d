/*
 * Exception for reference book errors, offering the standard exception constructors plus a
 * formatting overload.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Core.ReferenceBook
{
    public class ReferenceBookException : Exception
    {
        public ReferenceBookException()
        {
        }

        public ReferenceBookException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Builds the message through string.Format, so a placeholder index beyond the supplied
        /// args throws FormatException instead of creating this exception.
        /// </summary>
        public ReferenceBookException(string message, params object[] args)
            : base(string.Format(message, args))
        {
        }

        public ReferenceBookException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ReferenceBookException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
