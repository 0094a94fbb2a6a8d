/*
 * Command names whose values equal the operation names of IUpdaterServiceContract; renaming an
 * operation means changing its constant too.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class UpdaterCommands
    {
        public const string UPDATE_SERVICE_COMMAND = "StartUpdateServer";

        public const string UPDATE_CLIENT_COMMAND = "StartClientUpdate";

        public const string RESTART_CLIENT_COMMAND = "RestartClient";

        public const string UNZIP_PACKAGE_COMMAND = "UnzipPackage";
    }
}
