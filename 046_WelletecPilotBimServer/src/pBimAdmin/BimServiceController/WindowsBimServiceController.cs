/*
 * Wraps System.ServiceProcess.ServiceController for one Windows service, converting between
 * ServiceStatus and ServiceControllerStatus by casting the numeric value.
 */
using System.ServiceProcess;

namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
	class WindowsBimServiceController : IBimServiceController
	{
		private readonly ServiceController _service;

		public WindowsBimServiceController(string serviceName)
		{
			ServiceName = serviceName;
			// Creating the ServiceController does not check that the service exists; a missing
			// service fails on the first Status read.
			_service = new ServiceController(serviceName);
		}

		public string ServiceName { get; }

		public ServiceStatus GetStatus()
		{
			// ServiceStatus is numbered as ServiceControllerStatus (Stopped = 1 ... Paused = 7).
			_service.Refresh();
			return (ServiceStatus)_service.Status;
		}

		public void Start()
		{
			_service.Start();
		}

		public void Start(string[] args)
		{
			_service.Start(args);
		}

		public void Stop()
		{
			_service.Stop();
		}

		public void WaitForStatus(ServiceStatus status)
		{
			// Blocks with no timeout until the service reaches the status.
			_service.WaitForStatus((ServiceControllerStatus)status);
		}

		public void Dispose()
		{
			_service.Dispose();
		}
	}
}
