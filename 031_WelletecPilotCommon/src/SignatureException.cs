using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Raised when a digital signature cannot be built, requested, read or checked.
    /// </summary>
    [Serializable]
    public class SignatureException : Exception
    {
        public SignatureException(string message) : base(message)
        {
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
