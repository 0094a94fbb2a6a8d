using Welletec.Pilot.Pipes;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.WinService
{
    /// <summary>
    /// Forwards server update requests to a separate updater process over a named pipe. One shared
    /// instance serves the whole process.
    /// </summary>
    class ServerUpdaterService: IServerUpdater
    {
        private static IServerUpdater Instance = null;
        private PipeClient _pipeClient;

        public static IServerUpdater GetInstance()
        {
            if (Instance == null)
            {
                Instance = new ServerUpdaterService();
            }

            return Instance;
        }

        private ServerUpdaterService()
        {
            _pipeClient = new PipeClient("welletec_pilot_updater_pipe");
        }

        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            // Start is called before every request, so each send begins by connecting the client.
            _pipeClient.Start(5000);
            var startUpdateCommand =
                new PipeCommand
                {
                    CommandName = "StartUpdateServer",
                    Args =
                    {
                        ["serviceName"] = "PilotServer",
                        ["zipPath"] = updatePath,
                        ["searchTag"] = serverTag,
                        ["environment"] = environment
                    }
                };
            _pipeClient.SendMessage(startUpdateCommand);
        }

        public void Dispose()
        {
            _pipeClient.Stop();
            _pipeClient = null;
        }
    }
}
