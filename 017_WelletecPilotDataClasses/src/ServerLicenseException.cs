using System;
using System.Runtime.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Raised by the server when a licence check fails; the client treats any subclass as a
    /// licence problem.
    /// </summary>
    [Serializable]
    public class ServerLicenseException : PilotServerException
    {
        public ServerLicenseException()
        {
        }

        public ServerLicenseException(string message) : base(message)
        {
        }

        public ServerLicenseException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ServerLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
