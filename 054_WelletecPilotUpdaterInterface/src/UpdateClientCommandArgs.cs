/*
 * Argument names for the client-update command: application id, user login, application path and
 * package path.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class UpdateClientCommandArgs
    {
        public const string APP_ID_ARG = "attachedAppId";

        public const string USER_LOGIN_ARG = "userLogin";

        public const string APP_PATH_ARG = "appPath";

        public const string PACKAGE_PATH_ARG = "packagePath";
    }
}
