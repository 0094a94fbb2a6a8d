/*
 * Defines what the update manager tells the UI about: an event carrying a ClientUpdateState, plus
 * one method per outcome of checking, downloading or restarting.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    public interface IClientUpdateListener
    {
        event EventHandler<ClientUpdateStateEventArgs> ClientUpdateStateChanged;
        void ClientIsUpToDate();
        void ServerUpdateRequired();
        void ServerVersionFailed(string errorMessage);
        void DownloadUpdateStarted(string version);
        void DownloadUpdateProgress(int progress);
        void DownloadUpdateFinished();
        void ClientUpdateError(Exception exception);
        void DownloadUpdateError(string errorMessage);
    }

    /// <summary>
    /// States carried by ClientUpdateStateChanged; most of them mirror a listener method.
    /// </summary>
    public enum ClientUpdateState
    {
        ServerUpdateRequired,
        UpToDate,
        ServerVersionUnavailable,
        DownloadStarted,
        DownloadFinished,
        DownloadError,
        DownloadInProgress
    }
}
