/*
 * Turns each update notification into a ClientUpdateStateChanged event that carries a
 * ClientUpdateState. Depending on the method, the event also carries a message, version string,
 * progress value or exception. Every method raises nothing while no handler is subscribed.
 * ClientUpdateManager and ClientUpdatePanelViewModel call these methods, and the view model
 * subscribes to the event to redraw the update panel.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdateListener: IClientUpdateListener
    {
        public event EventHandler<ClientUpdateStateEventArgs> ClientUpdateStateChanged;

        public void ClientIsUpToDate()
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.UpToDate));
        }

        public void ServerUpdateRequired()
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.ServerUpdateRequired));
        }

        public void ServerVersionFailed(string errorMessage)
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.ServerVersionUnavailable, errorMessage));
        }

        public void DownloadUpdateStarted(string version)
        {
            // The version goes through the string overload, so it ends up in the event's Message
            // property.
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.DownloadStarted, version));
        }

        public void DownloadUpdateProgress(int progress)
        {
            // Progress is passed as the integer percentage that ClientUpdateImpl computes from the
            // bytes received so far.
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.DownloadInProgress, progress));
        }

        public void DownloadUpdateFinished()
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.DownloadFinished));
        }

        /// <summary>
        /// Both error methods map to DownloadError. This one lets ClientUpdateStateEventArgs turn
        /// the exception into the message text.
        /// </summary>
        public void ClientUpdateError(Exception exception)
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.DownloadError, exception));
        }

        public void DownloadUpdateError(string errorMessage)
        {
            if (ClientUpdateStateChanged != null)
                ClientUpdateStateChanged(this, new ClientUpdateStateEventArgs(ClientUpdateState.DownloadError, errorMessage));
        }
    }
}
