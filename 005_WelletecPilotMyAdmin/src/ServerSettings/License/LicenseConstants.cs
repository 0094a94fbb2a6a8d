/*
 * Holds one shared string constant for license-related code to read.
 */
namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    internal class LicenseConstants
    {
        public const string LICENSE_MAIL = "license@vendor.example";
    }
}
