using System;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// Thrown for a licence signed with a test key; the server reports it as a cheated licence.
    /// </summary>
    [Serializable]
    public class SignedByTestLicenseException : LicenseException
    {
        public SignedByTestLicenseException() : base("License is signed by a test key")
        {
        }

        public SignedByTestLicenseException(string message) : base(message)
        {
        }
    }
}
