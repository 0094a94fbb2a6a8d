/*
 * Receives license data and hands a LicenseExternalData value back to the caller.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface ILicenseInfoListener
    {
        LicenseExternalData OnLicenseInfoReceived(LicenseExternalData licenseInfo);
    }
}
