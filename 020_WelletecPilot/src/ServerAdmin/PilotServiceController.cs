using System;
using System.ServiceProcess;

namespace Welletec.Pilot.ServerAdmin
{
    /// <summary>
    /// Wraps one ServiceController created in the constructor for a fixed service name.
    /// </summary>
    internal class PilotServiceController : IDisposable
    {
        private readonly ServiceController _service;
        private readonly string _serviceName;

        public PilotServiceController(string serviceName)
        {
            _serviceName = serviceName;
            // Windows services exist only on Windows. Elsewhere no controller is made, and the
            // service reads as not installed.
            if (OperatingSystem.IsWindows())
                _service = new ServiceController(serviceName);
        }

        public string ServiceName => _serviceName;

        public ServiceController GetService()
        {
            return _service;
        }

        public string GetStatus()
        {
            // Outside Windows there is no controller. On Windows a missing service shows up
            // instead when Status is read, which is refreshed on each call.
            if (_service == null)
            {
                return "not installed";
            }
            ServiceControllerStatus status;
            try
            {
                _service.Refresh();
                status = _service.Status;
            }
            catch (InvalidOperationException)
            {
                return "not installed";
            }
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    return "running";
                case ServiceControllerStatus.Stopped:
                    return "stopped";
                case ServiceControllerStatus.Paused:
                    return "paused";
                case ServiceControllerStatus.StopPending:
                    return "stopping";
                case ServiceControllerStatus.StartPending:
                    return "starting";
                default:
                    // Covers the remaining states, such as continue-pending and pause-pending.
                    return "status changing";
            }
        }

        public string GetServiceVersion()
        {

            return "";
        }

        public void Dispose()
        {
            _service?.Dispose();
        }

    }
}
