namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
	/// <summary>
	/// Linux implementation of the service controller.
	/// </summary>
	class LinuxBimServiceController : IBimServiceController
	{
		public string ServiceName { get; }

		public ServiceStatus GetStatus()
		{
			// Callers treat Unknown as a status they cannot determine.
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
