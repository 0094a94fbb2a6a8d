/*
 * Argument names for the restart-client command; the values repeat the first three update-client
 * argument names.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class RestartClientCommandArgs
    {
        public const string APP_ID_ARG = "attachedAppId";

        public const string USER_LOGIN_ARG = "userLogin";

        public const string APP_PATH_ARG = "appPath";
    }
}
