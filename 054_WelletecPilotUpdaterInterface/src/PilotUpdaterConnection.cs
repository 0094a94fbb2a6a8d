/*
 * Sends requests over a local named pipe to the updater Windows service. Each request first closes
 * the channel left by the previous one, then opens a fresh channel. Only one channel is held at a
 * time, and Dispose closes the last one. The running check asks the service controller directly
 * and does not use the pipe.
 */
using System;
using System.ServiceModel;
using System.ServiceProcess;

namespace Welletec.Pilot.Updater.Interface
{
    public class PilotUpdaterConnection : IDisposable
    {
        /// <summary>
        /// Holds the channel from the latest call. It is null before the first call and after
        /// CloseChannel or Dispose.
        /// </summary>
        private IUpdaterServiceContract _service;
        private readonly NetNamedPipeBinding _binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

        private readonly EndpointAddress _endpoint =
            new EndpointAddress("net.pipe://localhost/PilotUpdater/WindowsService");

        public PilotUpdaterConnection()
        {
            // TimeSpan(0, 0, 10, 0) is days, hours, minutes, seconds, so this is ten minutes.
            _binding.ReceiveTimeout = new TimeSpan(0, 0, 10, 0);
        }

        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            CloseChannel();
            _service = ChannelFactory<IUpdaterServiceContract>.CreateChannel(_binding, _endpoint);
            // The first argument is always the fixed name "PilotServer".
            _service.StartUpdateServer("PilotServer", updatePath, serverTag, environment);
        }

        public void StartUpdateClient(int processId, string userLogin, string appPath, string packagePath)
        { 
            CloseChannel();
            _service = ChannelFactory<IUpdaterServiceContract>.CreateChannel(_binding, _endpoint);
            _service.StartClientUpdate(processId, userLogin, appPath, packagePath);
        }

        public string UnzipPackage(string zipPath, string searchTag, string environment)
        {
            CloseChannel();
            _service = ChannelFactory<IUpdaterServiceContract>.CreateChannel(_binding, _endpoint);
            return _service.UnzipPackage(zipPath, searchTag, environment);
        }

        public bool CheckIfUpdaterIsRunning()
        {
            var serv = new ServiceController("PilotUpdater");
            // Reading Status throws if no service with this name is installed.
            return serv.Status == ServiceControllerStatus.Running;
        }

        public void RestartClient(int processId, string userLogin, string appPath)
        {
            CloseChannel();
            _service = ChannelFactory<IUpdaterServiceContract>.CreateChannel(_binding, _endpoint);
            _service.RestartClient(processId, userLogin, appPath);
        }

        public void Dispose()
        {
            CloseChannel();
            _service = null;
        }

        private void CloseChannel()
        {
            // A null _service gives null here, so nothing is closed.
            var channel = _service as ICommunicationObject;
            if (channel == null) return;
            try
            {
                // A faulted channel cannot be closed gracefully. Close can also throw, and the
                // catch then aborts, so cleanup never throws.
                if (channel.State == CommunicationState.Faulted) channel.Abort();
                else channel.Close();
            }
            catch
            {
                channel.Abort();
            }
            // Clearing the field stops a later call or Dispose from closing the same channel
            // twice.
            _service = null;
        }
    }
}
