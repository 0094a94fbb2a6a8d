/*
 * Turns connection events from the listener into what the connection view and the tray icon show.
 * The constructor subscribes to the listener's ConnectionStateChanged event and Detach removes
 * that handler. Between the two, each event is mapped into the view's state, status text, error
 * text and server URL, plus a tray state or tray error. The mapping goes first by connection state
 * and then, for errors, by exception type. CreateContext, OnRepositoryInitialized, UserIsDeleted
 * and UserNotOnPosition are called from outside to push the same kind of updates at fixed points
 * in the context's lifecycle. The view is the only place where the current connection state is
 * kept.
 */
using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs;
using log4net;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;
using ForceOfflineException = Welletec.Pilot.LocalStorage.ForceOfflineException;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux
{
    using Properties = Welletec.Pilot.ThreeDStorageLinux.Properties.Resources;

    internal class ConnectionViewController
    {
        /// <summary>
        /// Uses the logger named after Context, so these messages appear under that logger's
        /// category.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Context));
        private readonly IConnectionView _view;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IContextWrapper _context;
        private readonly ITrayController _trayController;
        private readonly IConnectionListener _listener;

        /// <summary>
        /// Subscribes at once, so events raised before CreateContext or OnRepositoryInitialized
        /// still reach the view; the subscription lasts until Detach.
        /// </summary>
        public ConnectionViewController(IConnectionView view, IConnectionListener listener, 
            IApplicationSettingsProvider settingsProvider, IContextWrapper context, 
            ITrayController trayController)
        {
            _view = view;
            _settingsProvider = settingsProvider;
            _context = context;
            _trayController = trayController;
            _listener = listener;
            listener.ConnectionStateChanged += listener_ConnectionStateChanged;
        }

        /// <summary>
        /// Stops following the listener's connection events (the client's next context has a
        /// controller of its own on the same view and tray).
        /// </summary>
        public void Detach()
        {
            _listener.ConnectionStateChanged -= listener_ConnectionStateChanged;
        }

        /// <summary>
        /// Reads IsOnline once and shows only Online or Offline; error states are never set here
        /// and come only through the event handler.
        /// </summary>
        public void OnRepositoryInitialized()
        {
            Logger.Info("OnRepository init start");

            var isOnline = _listener.IsOnline;
            _view.ClientConnectionState = isOnline ? ClientConnectionState.Online : ClientConnectionState.Offline;
            _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
            _view.ConnectionStateText = isOnline ? Properties.Online : Properties.Offline;
            // The tray is given the value just written to the view, so both show the same state.
            _trayController.SetConnectionState(_view.ClientConnectionState);

            Logger.Info("OnRepository init finish");
        }

        /// <summary>
        /// Clears the tray and then shows NoSettings if the connection settings fail IsValid, or
        /// Connecting with the configured server URL otherwise. On the invalid path the tray stays
        /// cleared and the server URL text is left as it was.
        /// </summary>
        public void CreateContext()
        {
            _trayController.Clear();
            if (!_settingsProvider.Settings.ConnectionSettings.IsValid())
            {
                _view.ClientConnectionState = ClientConnectionState.NoSettings;
                _view.ConnectionStateText = Properties.NoConnection;
                return;
            }
            _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
            _view.ClientConnectionState = ClientConnectionState.Connecting;
            _trayController.SetConnectionState(ClientConnectionState.Connecting);
        }

        /// <summary>
        /// Shows a fixed credentials message as a literal string in both view and tray, and puts
        /// the view into the Error state.
        /// </summary>
        public void UserIsDeleted()
        {
            _view.ClientConnectionState = ClientConnectionState.Error;
            _view.ConnectionErrorText = "The user name or password is incorrect";
            _view.ConnectionStateText = Properties.NoConnection;
            _trayController.SetConnectionError("The user name or password is incorrect");
        }

        /// <summary>
        /// Does the same as UserIsDeleted with the position message, but sets the view state to
        /// Error last.
        /// </summary>
        public void UserNotOnPosition()
        {
            _view.ConnectionErrorText = "Person isn't assigned to a position";
            _view.ConnectionStateText = Properties.NoConnection;
            _trayController.SetConnectionError("Person isn't assigned to a position");
            _view.ClientConnectionState = ClientConnectionState.Error;
        }

        /// <summary>
        /// Maps a license exception to the text shown to the user. A count overflow and a cheated
        /// license give fixed resource strings, and an expired license inserts the exception
        /// message into the LicenseEnded format. Any other type gets the common license error. For
        /// a cheated license it also calls CheatedLicense on the view before returning, so the
        /// method changes the view and is not a plain lookup.
        /// </summary>
        private string ProcessLicenseException(Exception e)
        {
            if (e is OverflowCountServerLicenseException)
                return Properties.LicenseCountExceed;
            if (e is OutOfDateServerLicenseException)
                return string.Format(Properties.LicenseEnded, (e as OutOfDateServerLicenseException).Message);
            if (e is CheatedServerLicenseException)
            {
                _view.CheatedLicense();
                return Properties.LicenseCheated;
            }
            return Properties.LicenseCommonError;
        }

        /// <summary>
        /// First checks the settings, then branches on the event's State. Error branches further on
        /// exception type, Online clears the license error, and Connecting is shown as Offline. Any
        /// other State value leaves the view and tray untouched.
        /// </summary>
        private void listener_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Invalid settings override whatever the event says; for example, an Online event
            // still ends in NoSettings when IsValid returns false.
            if (!_settingsProvider.Settings.ConnectionSettings.IsValid())
            {
                _view.ConnectionStateText = Properties.NoConnection;
                _trayController.Clear();
                _trayController.SetConnectionState(ClientConnectionState.NoSettings);
                _view.ClientConnectionState = ClientConnectionState.NoSettings;
                return;
            }

            if (e.State == ConnectionState.Error)
            {
                // The raw exception is stored on the view for every error, before any
                // type-specific branch runs.
                _view.Error = e.Error;
                // License errors are tested first, so they win over the generic branches below.
                // When the context is already initialized, the view is forced offline before the
                // message is built.
                if (e.Error is ServerLicenseException)
                {
                    if (_context.IsInitialized)
                        _view.ForceOfflineMode();
                    var result = ProcessLicenseException(e.Error);
                    _view.ConnectionStateText = Properties.NoConnection;
                    _view.ConnectionErrorText = result;
                    _view.LicenseErrorText = result;
                    _trayController.SetConnectionError(result);
                    _view.ClientConnectionState = ClientConnectionState.Error;
                }
                else if (e.Error is VersionMatchException)
                {
                    // A version mismatch asks the view to check for a client update and shows
                    // Offline text with an Error state, but leaves the tray unchanged.
                    var ex = e.Error as VersionMatchException;
                    _view.CheckClientIsUpToDate();
                    _view.ConnectionErrorText = ex.Message;
                    _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                    _view.ConnectionStateText = Properties.Offline;
                    _view.ClientConnectionState = ClientConnectionState.Error;
                }
                else
                {
                    // Before the context finishes initializing, every error that is neither a
                    // license nor a version error is shown as a plain connection error, whatever
                    // its type. The typed branches below apply only once IsInitialized is true.
                    if (!_context.IsInitialized)
                    {
                        _view.ConnectionErrorText = e.Error.Message;
                        _view.ConnectionStateText = Properties.NoConnection;
                        _trayController.SetConnectionError(e.Error.Message);
                        _view.ClientConnectionState = ClientConnectionState.Error;
                    }
                    else if (e.Error is ForceOfflineException)
                    {
                        // A forced offline switch is shown as Offline rather than Error, and the
                        // tray is not updated.
                        _view.ConnectionErrorText = e.Error.Message;
                        _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                        _view.ConnectionStateText = Properties.Offline;
                        _view.ClientConnectionState = ClientConnectionState.Offline;
                    }
                    else if (e.Error is PilotServerOfflineException)
                    {
                        // Both view and tray go to Offline, and the error message is kept for
                        // display.
                        _view.ConnectionErrorText = e.Error.Message;
                        _view.ConnectionStateText = Properties.Offline;
                        _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                        _trayController.SetConnectionState(ClientConnectionState.Offline);
                        _view.ClientConnectionState = ClientConnectionState.Offline;
                    }
                    else if (e.Error is PilotServerException)
                    {
                        // Checked after the offline case, so an error that matches both type tests
                        // takes the Offline branch. This case shows Error in both view and tray.
                        _view.ConnectionErrorText = e.Error.Message;
                        _view.ConnectionStateText = Properties.NoConnection;
                        _trayController.SetConnectionError(e.Error.Message);
                        _view.ClientConnectionState = ClientConnectionState.Error;
                    }
                    else if (e.Error is PilotSecurityAccessDeniedException)
                    {
                        // Access denial forces offline mode when the context is initialized, then
                        // reports an error. An initialized-context error that matches none of
                        // these types changes only the view's Error property set above.
                        if (_context.IsInitialized)
                            _view.ForceOfflineMode();
                        _view.ConnectionErrorText = e.Error.Message;
                        _view.ConnectionStateText = Properties.NoConnection;
                        _trayController.SetConnectionError(e.Error.Message);
                        _view.ClientConnectionState = ClientConnectionState.Error;   
                    }
                }
            }
            else if (e.State == ConnectionState.Online)
            {
                // Clearing the license text here removes any license error shown by an earlier
                // Error event.
                _view.LicenseErrorText = string.Empty;
                _view.ServerUrlText = _settingsProvider.Settings.ConnectionSettings.Server;
                _view.ConnectionStateText = Properties.Online;
                _trayController.SetConnectionState(ClientConnectionState.Online);
                _view.ClientConnectionState = ClientConnectionState.Online;
            }
            else if (e.State == ConnectionState.Connecting)
            {
                // Connecting is shown as Offline with NoConnection text, and any visible update
                // panel is hidden.
                _view.HideUpdatePanel();
                _view.ConnectionStateText = Properties.NoConnection;
                _trayController.SetConnectionState(ClientConnectionState.Offline);
                _view.ClientConnectionState = ClientConnectionState.Offline;
            }
        }
    }
}
