/*
 * Contract with two navigation calls: show one LicenseDataEx, or show the license list.
 */
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.MyAdmin
{
    public interface ILicenseNavigator
    {
        void ShowLicense(LicenseDataEx license);
        void ShowLicenseList();
    }
}
