/*
 * Holds the License taken from license data, either parsed from raw XML bytes or from an already
 * parsed LicenseDataEx, and answers product lookups and a trial check.
 */
using System;
using System.IO;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.MyAdmin.Tools
{
    class LicenseHelper
    {
        private readonly License _license;

        internal LicenseHelper(Byte[] licenseData)
        {
            using (var stream = new MemoryStream(licenseData))
            {
                var licenseDataInfo = LicenseDataEx.FromXml(stream);

                // Leaving _license null here is allowed: GetProduct then returns null and IsTrial
                // returns false instead of throwing.
                if (licenseDataInfo.LicenseData == null)
                    return;

                _license = licenseDataInfo.LicenseData.License;
            }
        }

        internal LicenseHelper(LicenseDataEx data)
        {
            _license = data.LicenseData.License;
        }

        internal Product GetProduct(int licenseCode)
        {
            if (_license == null)
                return null;

            return _license.GetProduct(licenseCode);
        }

        internal bool IsTrial() => _license != null && _license.IsTrial;
    }
}
