/*
 * Argument names for the server-update command; the values equal the parameter names of
 * IUpdaterServiceContract.StartUpdateServer.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class UpdateServerCommandArgs
    {
        public const string SERVICE_NAME_ARG = "serviceName";

        public const string ZIP_PATH_ARG = "zipPath";

        public const string SEARCH_TAG_ARG = "searchTag";

        public const string ENVIROMENT_ARG = "environment";
    }
}
