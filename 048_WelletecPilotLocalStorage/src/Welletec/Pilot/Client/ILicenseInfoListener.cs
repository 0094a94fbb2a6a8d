/*
 * Defines a callback that takes raw license bytes and may return license data or null.
 */
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.Client
{
    public interface ILicenseInfoListener
    {
        LicenseDataEx? OnLicenseInfoReceived(byte[] rawLicenseInfo);
    }
}
