/*
 * Server-side update operations: check availability, compare versions, download a package and
 * register the manager that receives callbacks.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    public interface IClientUpdateApi : IDisposable
    {
        bool CheckUpdateAvailability();

        void CheckRecentVersion(Version serverVersion);

        void DownloadUpdate(string tmpUpdateFilePathLocal, string updatePackageName);

        /// <summary>
        /// Sets where results of the other calls are reported, through
        /// IClientUpdateManagerCallbacks.
        /// </summary>
        void SetClientUpdateManager(IClientUpdateManagerCallbacks updateManager);

        Version GetServerVersion();
    }
}
