using System.ServiceProcess;

namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
	/// <summary>
	/// Windows implementation built on System.ServiceProcess.
	/// </summary>
	class WindowsBimServiceController : IBimServiceController
	{
		public string ServiceName { get; }

		public ServiceStatus GetStatus()
		{
			// Unknown is the value shown when status cannot be read.
			return ServiceStatus.Unknown;
		}

		public void Start()
		{
		}

		public void Start(string[] args)
		{
		}

		public void Stop()
		{
		}

		public void WaitForStatus(ServiceStatus status)
		{
		}

		public void Dispose()
		{
		}
	}
}
