/*
 * Drives a systemd unit by running systemctl as a child process and matching its text output.
 * GetStatus asks only for LoadState and ActiveState and maps them onto ServiceStatus. Start and
 * Stop return once systemctl exits, which may be before the unit settles. WaitForStatus therefore
 * polls GetStatus every 250 ms until the wanted state shows.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
	class LinuxBimServiceController : IBimServiceController
	{
		public LinuxBimServiceController(string serviceName)
		{
			ServiceName = serviceName;
		}

		public string ServiceName { get; }

		public ServiceStatus GetStatus()
		{
			// systemd's unit states; a unit systemd does not know is reported as the Windows
			// controller reports a missing service.
			var output = Systemctl("show", "--property=LoadState,ActiveState", ServiceName);
			// A unit systemd cannot find is reported as an error rather than as a status, so
			// ControlService prints its message.
			if (output.Contains("LoadState=not-found"))
				throw new InvalidOperationException("Service " + ServiceName + " was not found (no systemd unit " + ServiceName + ").");
			// A reloading unit still counts as running, and a failed one counts as stopped.
			if (output.Contains("ActiveState=active") || output.Contains("ActiveState=reloading"))
				return ServiceStatus.Running;
			if (output.Contains("ActiveState=inactive") || output.Contains("ActiveState=failed"))
				return ServiceStatus.Stopped;
			if (output.Contains("ActiveState=activating"))
				return ServiceStatus.StartPending;
			if (output.Contains("ActiveState=deactivating"))
				return ServiceStatus.StopPending;
			// Any other ActiveState maps to Unknown.
			return ServiceStatus.Unknown;
		}

		public void Start()
		{
			Systemctl("start", ServiceName);
		}

		public void Start(string[] args)
		{
			// systemctl hands no arguments to a unit: it starts with the arguments of its ExecStart.
			Start();
		}

		public void Stop()
		{
			Systemctl("stop", ServiceName);
		}

		public void WaitForStatus(ServiceStatus status)
		{
			// As ServiceController.WaitForStatus: polls without a timeout.
			while (GetStatus() != status)
				Thread.Sleep(250);
		}

		/// <summary>
		/// Holds no resources; each systemctl process is disposed inside Systemctl.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Runs systemctl with each argument passed separately, so no shell quoting is involved. A
		/// nonzero exit code becomes an InvalidOperationException carrying the trimmed stderr text,
		/// and success returns stdout.
		/// </summary>
		private static string Systemctl(params string[] args)
		{
			var startInfo = new ProcessStartInfo("systemctl") { RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var arg in args)
				startInfo.ArgumentList.Add(arg);
			using (var process = System.Diagnostics.Process.Start(startInfo))
			{
				var output = process.StandardOutput.ReadToEnd();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException("systemctl " + string.Join(" ", args) + ": " + error.Trim());
				return output;
			}
		}
	}
}
