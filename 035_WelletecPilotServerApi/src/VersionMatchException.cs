using System;

namespace Welletec.Pilot.Server.Api
{
    /// <summary>
    /// The client and server versions do not fit together; the message says which version is
    /// needed.
    /// </summary>
    [Serializable]
    public class VersionMatchException : Exception
    {
        public VersionMatchException()
        {
        }

        public VersionMatchException(string message) : base(message)
        {
        }

        public VersionMatchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
