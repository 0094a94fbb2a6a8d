using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// The session or token is not, or no longer, accepted by the server; the client has to
    /// authenticate again.
    /// </summary>
    [Serializable]
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
        }

        public UnauthorizedException(string message) : base(message)
        {
        }

        public UnauthorizedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected UnauthorizedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
