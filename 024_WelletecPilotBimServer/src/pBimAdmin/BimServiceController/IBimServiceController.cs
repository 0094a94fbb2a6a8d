/*
 * Lists service states and declares a disposable controller for querying, starting, stopping and
 * waiting on a named service.
 */
namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    enum ServiceStatus
    {
        /// <summary>
        /// Unknown is the default value of ServiceStatus.
        /// </summary>
        Unknown,
        Stopped,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused
    }

    interface IBimServiceController: System.IDisposable
    {
        ServiceStatus GetStatus();

        void Start();

        void Start(string[] args);

        void Stop();

        void WaitForStatus(ServiceStatus status);

        string ServiceName { get; }
    };
}
