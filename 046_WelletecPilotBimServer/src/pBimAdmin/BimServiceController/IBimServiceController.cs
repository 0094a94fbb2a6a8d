/*
 * Common interface over the Windows and systemd service controllers. ServiceStatus follows the
 * Windows status numbering, and Unknown takes the otherwise unused zero.
 */
using System;

namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    interface IBimServiceController : IDisposable
    {
        ServiceStatus GetStatus();
        void Start();
        void Start(string[] args);
        void Stop();
        void WaitForStatus(ServiceStatus status);
        string ServiceName { get; }
    }

    enum ServiceStatus
    {
        Unknown,
        Stopped,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused,
    }
}
