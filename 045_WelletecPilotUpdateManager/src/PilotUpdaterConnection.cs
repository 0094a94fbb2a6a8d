using System;
using System.ServiceModel;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.UpdateManager
{
    // подключение к загрузчику
    public class PilotUpdaterConnection : IServerUpdater, IDisposable, IClientUpdater
    {
        private PipeClient _pipeClient;

        public PilotUpdaterConnection()
        {
            _pipeClient = new PipeClient("welletec_pilot_updater_pipe");
        }

        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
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
            _pipeClient.SendMessage(cmdMessage);
        }

        public void StartUpdateClient(int processId, string userLogin, string appPath, string packagePath)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "StartClientUpdate",
                Args =
                {
                    ["attachedAppId"] = processId.ToString(),
                    ["userLogin"] = userLogin,
                    ["appPath"] = appPath,
                    ["packagePath"] = packagePath
                }
            };
            _pipeClient.SendMessage(cmdMessage);
        }

        public string UnzipPackage(string zipPath, string searchTag, string environment)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "UnzipPackage",
                Args = { ["zipPath"] = zipPath, ["searchTag"] = searchTag, ["environment"] = environment }
            };
            return _pipeClient.SendMessage(cmdMessage);
        }

        public void RestartClient(int processId, string userLogin, string appPath)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "RestartClient",
                Args =
                {
                    ["attachedAppId"] = processId.ToString(),
                    ["userLogin"] = userLogin,
                    ["appPath"] = appPath
                }
            };
            _pipeClient.SendMessage(cmdMessage);
        }

        public void Dispose()
        {
            _pipeClient.Stop();
            _pipeClient = null;
        }
    }

    public static class PipeClientExtensions
    {
        public static void TryToStart(this PipeClient client, int timeout = 5000)
        {
            try
            {
                client.Start(timeout);
            }
            catch (Exception e)
            {
                throw new Exception("Pilot Updater service is not running" + e.Message);
            }
        }
    }
}
