using System;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// Base of every licence refusal: a licence that is missing, corrupted, expired or out of
    /// seats. The server maps each kind to its own server-side exception.
    /// </summary>
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException()
        {
        }

        public LicenseException(string message) : base(message)
        {
        }

        public LicenseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
