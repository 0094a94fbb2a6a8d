/*
 * Forwards server-update requests to a separate updater process over a named pipe.
 * StartUpdateServer packs its arguments into a PipeCommand and sends it through a short-lived
 * PipeClient. GetInstance creates one instance lazily and returns it on every call; the class
 * keeps no state, so Dispose releases nothing.
 */
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.WinService
{
    class ServerUpdaterService: IServerUpdater
    {
        /// <summary>
        /// Filled by the first GetInstance call; the private constructor leaves GetInstance as the
        /// only way to create an instance.
        /// </summary>
        private static IServerUpdater Instance = null;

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
        }

        /// <summary>
        /// The three arguments go under fixed keys, with serviceName always "PilotServer", so the
        /// updater side must read these exact names.
        /// </summary>
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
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
            // One client a call: the updater closes the pipe after each message. Stop disposes
            // the client, also when Start times out or SendMessage throws.
            var pipeClient = new PipeClient("welletec_pilot_updater_pipe");
            try
            {
                // 5000 is passed as Start's timeout. If Start throws, SendMessage is skipped and
                // the finally block still runs.
                pipeClient.Start(5000);
                pipeClient.SendMessage(startUpdateCommand);
            }
            finally
            {
                pipeClient.Stop();
            }
        }

        public void Dispose()
        {
        }
    }
}
