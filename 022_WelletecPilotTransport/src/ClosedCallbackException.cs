/*
 * Serializable exception with the standard constructor set, including the protected one used
 * during deserialization; it adds no data of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Transport
{
    [Serializable]
    public class ClosedCallbackException : Exception
    {
        public ClosedCallbackException()
        {
        }

        public ClosedCallbackException(string message) : base(message)
        {
        }

        public ClosedCallbackException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ClosedCallbackException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
