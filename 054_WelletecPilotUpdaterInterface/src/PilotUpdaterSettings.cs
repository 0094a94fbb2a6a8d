/*
 * Fixed local named-pipe addresses for the updater service and the server, the service name, and
 * an updater pipe name.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class PilotUpdaterSettings
    {
        /// <summary>
        /// net.pipe addresses accept connections only from the same machine.
        /// </summary>
        public const string ENDPOINT_ADDRESS = "net.pipe://localhost/PilotUpdater/WindowsService";

        public const string SERVER_ENDPOINT_ADDRESS = @"net.pipe://localhost/PilotServer/Server";

        public const string SERVICE_NAME = "PilotUpdater";
            
        public const string UPDATER_SERVER_PIPE_NAME = "welletec_pilot_updater_pipe";
    }
}
