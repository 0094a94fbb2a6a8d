/*
 * Turns connection events and setup steps into the state, texts and tray indicator of a connection
 * view. The constructor subscribes to the listener's ConnectionStateChanged event, and the private
 * handler then maps each event to one of NoSettings, Error, Offline or Online, writing matching
 * texts to the view and the tray. OnRepositoryInitialized reads the listener's current IsOnline
 * flag rather than waiting for an event, and CreateContext resets the tray before a connection
 * attempt. The public error setters let callers put the view into Error with a chosen message
 * outside the event path.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Transport;
using System;
using Welletec.Pilot.DataClasses;
using log4net;
using Welletec.Pilot.Server.Api;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;
using ForceOfflineException = Welletec.Pilot.LocalStorage.ForceOfflineException;

namespace Welletec.Pilot.Client
{
    class ConnectionViewController
    {
        private readonly IConnectionView _view;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IContextWrapper _context;
        private readonly ITrayController _trayController;
        private readonly IConnectionListener _listener;
        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(Context));

        public ConnectionViewController(IConnectionView view,
            IConnectionListener listener, IApplicationSettingsProvider settingsProvider,
            IContextWrapper context, ITrayController trayController)
        {
            _view = view;
            _settingsProvider = settingsProvider;
            _context = context;
            _trayController = trayController;
            _listener = listener;
            // The controller sees no event raised before this subscription, which is why
            // OnRepositoryInitialized reads the listener's IsOnline flag directly instead.
            _listener.ConnectionStateChanged += listener_ConnectionStateChanged;
        }

        /// <summary>
        /// Maps the single IsOnline flag to Online or Offline only, so any Error or NoSettings
        /// state already shown in the view is replaced here.
        /// </summary>
        public void OnRepositoryInitialized()
        {
            Logger.Info("OnRepository init start");
            var online = this._listener.IsOnline;
            _view.ClientConnectionState = online ?
                ClientConnectionState.Online : ClientConnectionState.Offline;
            _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
            _view.ConnectionStateText = online ?
                Properties.Resources.Online : Properties.Resources.Offline;
            // Reads back the state just assigned to the view, so the tray and the view always show
            // the same value.
            _trayController.SetConnectionState(_view.ClientConnectionState);
            Logger.Info("OnRepository init finish");
        }

        /// <summary>
        /// Resets the tray, then shows NoSettings when the settings are invalid, or
        /// Connecting until the first listener event.
        /// </summary>
        public void CreateContext()
        {
            _trayController.Clear();
            if (!_settingsProvider.Settings.ConnectionSettings.IsValid())
            {
                // This branch sets no server URL and leaves the tray empty after the Clear above,
                // unlike the valid-settings branch.
                _view.ClientConnectionState = ClientConnectionState.NoSettings;
                _view.ConnectionStateText = Properties.Resources.NoConnection;
                return;
            }

            _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
            _view.ClientConnectionState = ClientConnectionState.Connecting;
            _trayController.SetConnectionState(ClientConnectionState.Connecting);
        }

        /// <summary>
        /// Same four writes as SetUserAccessDenied, but with a fixed English message instead of one
        /// passed in or taken from Resources; UserNotOnPosition below follows the same pattern.
        /// </summary>
        public void UserIsDeleted()
        {
            _view.ClientConnectionState = ClientConnectionState.Error;
            _view.ConnectionErrorText = "The user name or password is incorrect";
            _view.ConnectionStateText = Properties.Resources.NoConnection;
            _trayController.SetConnectionError("The user name or password is incorrect");
        }

        public void UserNotOnPosition()
        {
            _view.ClientConnectionState = ClientConnectionState.Error;
            _view.ConnectionErrorText = "Person isn't assigned to a position";
            _view.ConnectionStateText = Properties.Resources.NoConnection;
            _trayController.SetConnectionError("Person isn't assigned to a position");
        }

        /// <summary>
        /// Also reached from the event handler for an UnauthorizedAccessException that arrives
        /// after the context is initialized.
        /// </summary>
        public void SetUserAccessDenied(string errorMessage)
        {
            _view.ClientConnectionState = ClientConnectionState.Error;
            _view.ConnectionErrorText = errorMessage;
            _view.ConnectionStateText = Properties.Resources.NoConnection;
            _trayController.SetConnectionError(errorMessage);
        }

        /// <summary>
        /// Picks a resource text by testing the specific licence subclasses in turn; any other
        /// licence error, including the base type, gets LicenseCommonError. For an out-of-date
        /// licence whose message is "X", the result is LicenseEnded with "X" filled into its {0}
        /// placeholder. The cheated case also tells the view before it returns.
        /// </summary>
        private string ProcessLicenseException(Exception e)
        {
            if (e is OverflowCountServerLicenseException)
            {
                return Properties.Resources.LicenseCountExceed;
            }
            if (e is OutOfDateServerLicenseException ex)
            {
                return string.Format(Properties.Resources.LicenseEnded, ex.Message);
            }
            if (e is CheatedServerLicenseException)
            {
                _view.CheatedLicense();
                return Properties.Resources.LicenseCheated;
            }
            return Properties.Resources.LicenseCommonError;
        }

        private void listener_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Settings are checked again on each event, because they may change after
            // CreateContext; while they are invalid every event shows NoSettings, whatever
            // state it reports.
            if (!_settingsProvider.Settings.ConnectionSettings.IsValid())
            {
                _view.ConnectionStateText = Properties.Resources.NoConnection;
                // The tray is cleared before it is set, so an earlier error shown there does not
                // stay beside the NoSettings state.
                _trayController.Clear();
                _trayController.SetConnectionState(ClientConnectionState.NoSettings);
                _view.ClientConnectionState = ClientConnectionState.NoSettings;
                return;
            }

            // All error handling sits under the Error state; the test order matters,
            // because a licence error ends the branch before the version and initialization checks
            // run.
            if (e.State == ConnectionState.Error)
            {
                // Stored before any branch runs, so even an error type that no branch below
                // matches still reaches the view through this property.
                _view.Error = e.Error;
                if (e.Error is ServerLicenseException)
                {
                    // Offline mode is forced only once the context is initialized; before that the
                    // view only shows the error.
                    if (_context.IsInitialized)
                    {
                        _view.ForceOfflineMode();
                    }

                    // The same text goes to both the connection error and the licence error; the
                    // licence text stays until an Online event clears it.
                    var errorText = ProcessLicenseException(e.Error);
                    _view.ConnectionStateText = Properties.Resources.NoConnection;
                    _view.ConnectionErrorText = errorText;
                    _view.LicenseErrorText = errorText;
                    _trayController.SetConnectionError(errorText);
                    _view.ClientConnectionState = ClientConnectionState.Error;
                    return;
                }
                // A version mismatch is shown as Offline rather than Error and leaves the tray
                // untouched; it is tested before the initialization check, so it applies at any
                // stage.
                if (e.Error is VersionMatchException versionEx)
                {
                    _view.CheckClientIsUpToDate();
                    _view.ConnectionErrorText = versionEx.Message;
                    _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                    _view.ConnectionStateText = Properties.Resources.Offline;
                    _view.ClientConnectionState = ClientConnectionState.Offline;
                    return;
                }
                // Before initialization every remaining error is shown as Error with its own
                // message, and credentials are asked for only when the outer exception is one of
                // the unauthorized types.
                if (!_context.IsInitialized)
                {
                    _view.ConnectionErrorText = e.Error.Message;
                    _view.ConnectionStateText = Properties.Resources.NoConnection;
                    _trayController.SetConnectionError(e.Error.Message);
                    _view.ClientConnectionState = ClientConnectionState.Error;

                    // Access denied ends here without a credential prompt, even if it would also
                    // match the unauthorized test below.
                    if (e.Error is PilotSecurityAccessDeniedException)
                        return;

                    if (e.Error is UnauthorizedException || e.Error is UnauthorizedAccessException)
                    {
                        _view.RequestAuth();
                    }
                    return;
                }

                // After initialization a forced offline is shown as Offline and the tray keeps
                // whatever it showed before.
                if (e.Error is ForceOfflineException)
                {
                    _view.ConnectionErrorText = e.Error.Message;
                    _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                    _view.ConnectionStateText = Properties.Resources.Offline;
                    _view.ClientConnectionState = ClientConnectionState.Offline;
                    return;
                }
                // Tested before the general PilotServerException branch, so an offline-server
                // error that is also a PilotServerException is still shown as Offline rather than
                // Error.
                if (e.Error is PilotServerOfflineException)
                {
                    _view.ConnectionErrorText = e.Error.Message;
                    _view.ConnectionStateText = Properties.Resources.Offline;
                    _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                    _trayController.SetConnectionState(ClientConnectionState.Offline);
                    _view.ClientConnectionState = ClientConnectionState.Offline;
                }
                else if (e.Error is PilotServerException)
                {
                    _view.ConnectionErrorText = e.Error.Message;
                    _view.ConnectionStateText = Properties.Resources.NoConnection;
                    _trayController.SetConnectionError(e.Error.Message);
                    _view.ClientConnectionState = ClientConnectionState.Error;
                }
                else if (e.Error is PilotSecurityAccessDeniedException)
                {
                    // Reaching this point needs IsInitialized to have been true at the earlier
                    // check, so this test repeats that check.
                    if (_context.IsInitialized)
                    {
                        _view.ForceOfflineMode();
                    }
                    _view.ConnectionErrorText = e.Error.Message;
                    _view.ConnectionStateText = Properties.Resources.NoConnection;
                    _trayController.SetConnectionError(e.Error.Message);
                    _view.ClientConnectionState = ClientConnectionState.Error;
                }
                else if (e.Error is UnauthorizedAccessException)
                {
                    SetUserAccessDenied(e.Error.Message);
                    _view.OnAccessDeniedException(e.Error.Message);
                    // Unlike the uninitialized path, which tests the outer exception, credentials
                    // are asked for here only when the inner exception is UnauthorizedException.
                    if (e.Error.InnerException is UnauthorizedException)
                    {
                        _view.RequestAuth();
                    }
                }
            }
            else if (e.State == ConnectionState.Online)
            {
                // Going online clears any licence error that an earlier Error event left.
                _view.LicenseErrorText = string.Empty;
                _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                _view.ConnectionStateText = Properties.Resources.Online;

                _trayController.SetConnectionState(ClientConnectionState.Online);
                _view.ClientConnectionState = ClientConnectionState.Online;
            }
            else if (e.State == ConnectionState.Offline)
            {
                // Unlike the Error state, an Offline event passes its Error to NotifyOffline
                // instead of assigning it to the view's Error property.
                _view.HideUpdatePanel();
                _view.ConnectionStateText = Properties.Resources.Offline;
                _trayController.SetConnectionState(ClientConnectionState.Offline);
                _view.ClientConnectionState = ClientConnectionState.Offline;
                _view.NotifyOffline(e.Error);
            }
        }

    }
}
