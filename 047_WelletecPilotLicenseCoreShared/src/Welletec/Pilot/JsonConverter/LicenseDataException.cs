using System;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// A licence file was read but refused (bad signature, duplicate id or INN). It carries the
    /// parsed data so the holder can still list the licence, marked corrupted.
    /// </summary>
    [Serializable]
    public class LicenseDataException : LicenseException
    {
        public LicenseDataException(string message, LicenseData licenseData) : base(message)
        {
            LicenseData = licenseData;
        }

        public LicenseData LicenseData { get; }
    }
}
