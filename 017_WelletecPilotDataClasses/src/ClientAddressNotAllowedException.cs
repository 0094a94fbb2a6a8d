using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The client's address is outside the IP range allowed for the user or administrator.
    /// </summary>
    [Serializable]
    public class ClientAddressNotAllowedException : PilotSecurityAccessDeniedException
    {
        public ClientAddressNotAllowedException()
        {
        }

        public ClientAddressNotAllowedException(string message) : base(message)
        {
        }

        public ClientAddressNotAllowedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ClientAddressNotAllowedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
