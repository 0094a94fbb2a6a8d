/*
 * Reports the state of one Windows service as a short lowercase word for display, wrapping a
 * single ServiceController that is created for the given name and released on Dispose.
 */
using System;
using System.ServiceProcess;

namespace Welletec.Pilot.Server.Pipes
{
    class PilotServiceController : IDisposable
    {
        private readonly ServiceController _service;

        public PilotServiceController(string serviceName)
        {
            _service = new ServiceController(serviceName);
        }

        public ServiceController GetService()
        {
            return _service;
        }

        public string GetStatus()
        {
            if (_service == null)
                return "not installed";

            ServiceControllerStatus status;
            try
            {
                // Refresh drops the cached status so each call reads the current state; reading
                // Status for a service that does not exist throws InvalidOperationException, which
                // is reported as not installed.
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
                }

            // Reached for ContinuePending and PausePending, the transitional states that have no
            // case of their own.
            return "status changing";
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
