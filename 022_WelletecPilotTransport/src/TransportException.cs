using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// The call could not be carried to or from the server. Serializable constructors let it travel
    /// as exception data; the binder allows its type.
    /// </summary>
    [Serializable]
    public class TransportException : Exception
    {
        public TransportException()
        {
        }

        public TransportException(string message) : base(message)
        {
        }

        public TransportException(string message, Exception inner) : base(message, inner)
        {
        }

        protected TransportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
