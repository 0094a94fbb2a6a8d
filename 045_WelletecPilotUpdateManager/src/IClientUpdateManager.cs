/*
 * Client-facing update operations: version checks, starting the download, and the version that is
 * available.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    public interface IClientUpdateManager : IDisposable
    {
        Version AvailableVersion { get; }
        void StartDownloadUpdate();
        void CheckIfClientIsUpToDate(Version serverVersion);
        bool CheckUpdateAvailability();
        Version GetServerVersion();
    }
}
