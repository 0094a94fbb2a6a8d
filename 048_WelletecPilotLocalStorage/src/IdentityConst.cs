/*
 * Defines two shared, reassignable identity strings for the desktop and storage sides.
 */
namespace Welletec.Pilot.LocalStorage
{
    public static class IdentityConst
    {
        public static string DesktopIdentity = "Pilot-Desktop";
        public static string StorageIdentity = "Pilot-Storage";
    }
}
