/*
 * Requests server updates from a separate updater process over a named pipe. Each
 * StartUpdateServer call starts the client and sends one command carrying the service name, zip
 * path, search tag and environment. It then logs the reply. Dispose stops the client.
 */
using Welletec.Pilot.BimServer.Worker.Pipes;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.UpdateService
{
    class WindowsServerUpdateService : IServerUpdater
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(WindowsServerUpdateService));
        private readonly PipeClient _pipeClient;
        private const string UPDATER_SERVER_PIPE_NAME = "welletec_pilot_updater_pipe";

        public WindowsServerUpdateService()
        {
            _pipeClient = new PipeClient(UPDATER_SERVER_PIPE_NAME);
        }

        /// <summary>
        /// Throws before sending anything if the updater pipe cannot be started within the default
        /// timeout. The updater's result is only logged, not returned to the caller.
        /// </summary>
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            _pipeClient.TryToStart();
            var command = new PipeCommand
            {
                CommandName = "StartUpdateServer",
                Args = { 
                    { "serviceName", "PilotBimServer" }, 
                    { "zipPath", updatePath },
                    { "searchTag", serverTag},
                    { "environment", environment}
                }
            };
            var result = _pipeClient.SendMessage(command);
            _logger.Info($"StartUpdateServer. updatePath = {updatePath}, serverTag = {serverTag}, environment = {environment}. Result {result}");
        }

        public void Dispose()
        {
            _pipeClient?.Stop();
        }
    }
}
