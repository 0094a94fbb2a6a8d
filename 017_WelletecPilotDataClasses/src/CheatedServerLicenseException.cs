using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The server licence failed its integrity check (tampered, or signed by a test key).
    /// </summary>
    [Serializable]
    public class CheatedServerLicenseException : ServerLicenseException
    {
        public CheatedServerLicenseException(string message) : base(message)
        {
        }

        protected CheatedServerLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
