/*
 * Maps an update event and the known server version to the ClientUpdatePanelFields the panel
 * should show. Each state yields a fresh object with its own visibility flags and a resource
 * message formatted with a version. The current client version is fixed at construction and
 * appears only in the message for a client newer than the server.
 */
using System;
using Welletec.Pilot.UpdateManager.Properties;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdatePanelResolver
    {
        private readonly Version _mCurrentVersion;

        public ClientUpdatePanelResolver(Version currentVersion)
        {
            _mCurrentVersion = currentVersion;
        }

        public ClientUpdatePanelFields GetFields(ClientUpdateStateEventArgs eventAruments, Version serverVersion)
        {
            var state = eventAruments.State;

            // When the server version is unknown and the event carries no message, every state
            // except the two quiet ones shows an unknown-server-version error instead. Events that
            // carry a message, such as a DownloadError, skip this check and keep their own text.
            if (serverVersion == null
                    && state != ClientUpdateState.ServerVersionUnavailable
                    && state != ClientUpdateState.UpToDate
                    && string.IsNullOrWhiteSpace(eventAruments.Message))
            {
                return new ClientUpdatePanelFields
                {
                    IsPanelVisible = true,
                    ErrorMessage = Resources.PilotServerVersionIsUnknown,
                };
            }

            switch (state)
            {
                // Both the up-to-date and server-version-unavailable states hide the panel.
                case ClientUpdateState.UpToDate:
                case ClientUpdateState.ServerVersionUnavailable:
                    return new ClientUpdatePanelFields();

                // Red text marks a client that is newer than the server; the message includes both
                // versions.
                case ClientUpdateState.ServerUpdateRequired:
                    return new ClientUpdatePanelFields
                    {
                        IsPanelVisible = true,
                        InfoColor = System.Windows.Media.Brushes.Red,
                        InfoMessage = string.Format(Resources.PilotClientIsNewerThanServerMessage, _mCurrentVersion, serverVersion),
                    };
                case ClientUpdateState.DownloadStarted:
                    return new ClientUpdatePanelFields
                    {
                        IsPanelVisible = true,
                        IsUpdateInProgress = true,
                        InfoMessage = string.Format(Resources.PilotClientUpdateIsRunning, serverVersion),
                    };
                // Same text as DownloadStarted, plus the percentage taken from the event.
                case ClientUpdateState.DownloadInProgress:
                    return new ClientUpdatePanelFields
                    {
                        IsPanelVisible = true,
                        IsUpdateInProgress = true,
                        Progress = eventAruments.Progress,
                        InfoMessage = string.Format(Resources.PilotClientUpdateIsRunning, serverVersion),
                    };
                // Only this state shows the restart button.
                case ClientUpdateState.DownloadFinished:
                    return new ClientUpdatePanelFields
                    {
                        IsPanelVisible = true,
                        IsRestartButtonVisible = true,
                        InfoMessage = string.Format(Resources.PilotClientUpdateRestartRequiered, serverVersion),
                    };
                // The error text comes straight from the event, and the other fields keep their
                // defaults.
                case ClientUpdateState.DownloadError:
                    return new ClientUpdatePanelFields
                    {
                        IsPanelVisible = true,
                        ErrorMessage = eventAruments.Message,
                    };

                // Any other state value throws instead of producing a panel.
                default:
                    throw new NotSupportedException("State is not supported: " + state);
            }
        }
    }
}
