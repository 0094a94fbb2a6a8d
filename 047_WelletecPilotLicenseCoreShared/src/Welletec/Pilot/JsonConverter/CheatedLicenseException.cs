using System;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// Thrown when a licence failed its signature or date check and was loaded as corrupted.
    /// </summary>
    [Serializable]
    public class CheatedLicenseException : LicenseException
    {
        public CheatedLicenseException() : base("License is corrupted")
        {
        }

        public CheatedLicenseException(string message) : base(message)
        {
        }
    }
}
