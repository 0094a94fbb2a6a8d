/*
 * Argument names for the unzip-package command: archive path, search tag and environment.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class UnzipCommandArgs
    {
        public const string ZIP_PATH_ARG = "zipPath";

        public const string SEARCH_TAG_ARG = "searchTag";

        public const string ENVIROMENT_ARG = "environment";
    }
}
