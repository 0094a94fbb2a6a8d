using System;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// Thrown when no seat is left for a licence type. Type names the licence or store that
    /// refused; the parameterless form carries no counts.
    /// </summary>
    [Serializable]
    public class OverflowLicenseCountException : LicenseException
    {
        public OverflowLicenseCountException() : base("License count exceeded")
        {
        }

        public OverflowLicenseCountException(int licenseType, int maxLicenses, Type type)
            : base($"License count exceeded for license type {licenseType}, maximum {maxLicenses} ({type?.Name})")
        {
            LicenseType = licenseType;
            MaxLicenses = maxLicenses;
            Type = type;
        }

        public int LicenseType { get; }

        public int MaxLicenses { get; }

        public Type Type { get; }
    }
}
