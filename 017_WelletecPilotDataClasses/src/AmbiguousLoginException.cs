using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The login matches more than one user. The inner exception holds the reason shown to the client.
    /// </summary>
    [Serializable]
    public class AmbiguousLoginException : PilotSecurityAccessDeniedException
    {
        public AmbiguousLoginException()
        {
        }

        public AmbiguousLoginException(string message) : base(message)
        {
        }

        public AmbiguousLoginException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AmbiguousLoginException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
