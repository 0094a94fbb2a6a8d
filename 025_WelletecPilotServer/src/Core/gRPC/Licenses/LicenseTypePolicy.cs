using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.Server.Core.gRPC.Licenses
{
    public static class LicenseTypePolicy
    {
        /// <summary>
        /// Plugin license codes are those at or above LicenseCodes.PLUGIN_START; their leases are
        /// owned by a session, the others by a login in a database.
        /// </summary>
        public static bool IsPlugin(int licenseType)
        {
            return licenseType >= LicenseCodes.PLUGIN_START;
        }
    }
}
