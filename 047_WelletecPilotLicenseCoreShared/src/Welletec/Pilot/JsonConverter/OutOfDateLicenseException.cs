using System;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// Thrown when a licence's validity date has passed.
    /// </summary>
    [Serializable]
    public class OutOfDateLicenseException : LicenseException
    {
        public OutOfDateLicenseException(DateTime expirationDate)
            : base($"License expired on {expirationDate}")
        {
            ExpirationDate = expirationDate;
        }

        public DateTime ExpirationDate { get; }
    }
}
