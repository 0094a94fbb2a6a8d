/*
 * Client update support. An enum gives the update state, and an API reports the newest version,
 * downloads an update package to a local file and registers download progress callbacks.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal enum ClientUpdateState
    {
        ServerUpdateRequired, 
        NeedToUpdate, 
        UpToDate
    }

    internal interface IClientUpdateApi
    {
        Version GetRecentVersion();

        Task DownloadUpdate(string tmpUpdateFilePathLocal, string updatePackageName);

        void RegisterUpdateDownloadCallback(IDownloadUpdatePackCallback downloadUpdatePackCallback);
    }
}
