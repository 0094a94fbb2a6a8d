using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// All licences of a kind are taken. Type is the licensed product, MaxLicenses the count the
    /// licence allows, LicenseType the licence kind's number.
    /// </summary>
    [Serializable]
    public class OverflowCountServerLicenseException : ServerLicenseException
    {
        public OverflowCountServerLicenseException(Type type, int maxLicenses, int licenseType)
            : base($"License count exceeded: {maxLicenses} licenses of type {licenseType} are in use")
        {
            Type = type;
            MaxLicenses = maxLicenses;
            LicenseType = licenseType;
        }

        protected OverflowCountServerLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public Type Type { get; }

        public int MaxLicenses { get; }

        public int LicenseType { get; }
    }
}
