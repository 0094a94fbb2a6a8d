/*
 * Backs the update panel. CheckClientIsUpToDate builds a fresh ClientUpdateManager for the given
 * connection and runs the version check. Every state the listener reports comes back through
 * OnClientUpdateStateChanged, which rebuilds PanelFields through ClientUpdatePanelResolver and
 * raises UpdateRequired, UpdateFailed or ClientVersionVerified. The manager field is shared
 * between the thread running the check and the thread raising listener events. The handler
 * therefore works on a local copy and disposes the manager only if an atomic swap to null
 * succeeds. The retry command acts on the current manager, and the restart commands act on the
 * updatable client and app.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.UpdateManager.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Updater.Interface;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdatePanelViewModel : PropertyChangedBase
    {
        protected readonly IClientUpdateListener _updateListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly IContextThreadDispatcher _dispatcher;
        protected readonly IUpdatableClient _updatableClient;
        protected readonly IUpdatableApp _updatableApp;
        private readonly Version _currentVersion;
        private readonly ClientUpdatePanelResolver _panelResolver;
        private ClientUpdatePanelFields _panelFields;
        private string _serverVersionStr;
        /// <summary>
        /// Replaced by each check and cleared to null after a download error, so every reader must
        /// tolerate null.
        /// </summary>
        private IClientUpdateManager _clientUpdateManager;
        /// <summary>
        /// Serializes CheckClientIsUpToDate calls only; the event handler does not take this lock.
        /// </summary>
        private readonly object _lockObj = new object();
        private string _clientOfflineText;

        public ClientUpdatePanelViewModel(IUpdatableClient updatableClient, IUpdatableApp updatableApp, IClientUpdateListener updateListener, IChunkSizeStrategy chunkSizeStrategy, IContextThreadDispatcher dispatcher)
        {
            _updatableApp = updatableApp;
            _updatableClient = updatableClient;
            _updateListener = updateListener;
            _chunkSizeStrategy = chunkSizeStrategy;
            _dispatcher = dispatcher;
            // When GetFakeVersion returns a version, it overrides the executing assembly version
            // for every comparison and message.
            _currentVersion = Welletec.Pilot.Common.Utils.ClientVersionExtension.GetFakeVersion() ?? Assembly.GetExecutingAssembly().GetName().Version;
            _panelResolver = new ClientUpdatePanelResolver(_currentVersion);
            _panelFields = new ClientUpdatePanelFields();
            // Subscribed for the whole lifetime of the view model. Events that arrive while no
            // manager is set are ignored by the handler.
            _updateListener.ClientUpdateStateChanged += OnClientUpdateStateChanged;
            RetryDownloadCommand = new DelegateCommand(RetryDownloadUpdate);

            RestartAndUpdateClientCommand = new RestartAndUpdateCommand(_updatableClient, _updatableApp, _updateListener);
            RestartClientCommand = new RestartCommand(_updatableClient, _updatableApp, _updateListener);
        }

        public ClientUpdatePanelFields PanelFields
        {
            get { return _panelFields; }
            set
            {
                _panelFields = value;
                NotifyOfPropertyChange(nameof(PanelFields));
            }
        }

        public event EventHandler UpdateRequired;
        public event EventHandler ClientVersionVerified;
        public event EventHandler UpdateFailed;

        public string ClientOfflineText
        {
            get { return _clientOfflineText; }
            set
            {
                _clientOfflineText = value;
                NotifyOfPropertyChange(nameof(ClientOfflineText));
            }
        }

        public string ServerVersion
        {
            get { return _serverVersionStr; }
            private set
            {
                _serverVersionStr = value;
                // Setting the server version also rebuilds the offline text from the current
                // version and the new value.
                ClientOfflineText = string.Format(Properties.Resources.ClientOfflineUpdateNeeded, _currentVersion, ServerVersion);
                NotifyOfPropertyChange(nameof(ServerVersion));
            }
        }

        public ICommand RetryDownloadCommand { get; private set; }
        public ICommand RestartAndUpdateClientCommand { get; private set; }
        public ICommand RestartClientCommand { get; private set; }

        /// <summary>
        /// Lets the caller supply a manager directly; the next CheckClientIsUpToDate disposes it
        /// and replaces it.
        /// </summary>
        public void InjectUpdateManager(IClientUpdateManager updateManager)
        {
            if (updateManager == null)
                throw new ArgumentNullException("updateManager");

            _clientUpdateManager = updateManager;
        }

        protected virtual void OnClientUpdateStateChanged(object sender, ClientUpdateStateEventArgs connectionStateEvent)
        {
            try
            {
                // The field is read once, so a concurrent replacement or clearing cannot change
                // the manager partway through the handler.
                var clientUpdateManager = _clientUpdateManager;
                if (clientUpdateManager == null)
                    return;

                // Every state except up-to-date and server-version-unavailable raises
                // UpdateRequired, including the progress and error states.
                if (connectionStateEvent.State != ClientUpdateState.UpToDate
                    && connectionStateEvent.State != ClientUpdateState.ServerVersionUnavailable)
                    RaiseUpdateRequired();

                PanelFields = _panelResolver.GetFields(connectionStateEvent, clientUpdateManager.AvailableVersion);

                // On error the server version is kept for the offline text. The failed manager is
                // dropped, so RetryDownloadUpdate does nothing until a new check runs, and then
                // UpdateFailed is raised.
                if (connectionStateEvent.State == ClientUpdateState.DownloadError)
                {
                    if (clientUpdateManager.AvailableVersion != null)
                        ServerVersion = clientUpdateManager.AvailableVersion.ToString();
                    // CompareExchange clears the field only if it still holds this manager.
                    // Exactly one thread disposes it, and a manager created meanwhile by a new
                    // check survives.
                    if (Interlocked.CompareExchange(ref _clientUpdateManager, null, clientUpdateManager) == clientUpdateManager)
                        clientUpdateManager.Dispose();
                    RaiseUpdateFailed();
                }

                if (connectionStateEvent.State != ClientUpdateState.UpToDate)
                    return;

                // Only an up-to-date result counts as verified.
                if (ClientVersionVerified != null)
                    ClientVersionVerified(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Произошел data race между 2х потоками: главным UI-потоком и серверным потоком. Для дальнейшего исследования причин бага поднять ошибку в главном UI-потоке. 
                _dispatcher.Invoke(() => { throw e; });
            }
        }

        /// <summary>
        /// Does nothing once an error has cleared the manager.
        /// </summary>
        private void RetryDownloadUpdate()
        {
            _clientUpdateManager?.StartDownloadUpdate();
        }

        /// <summary>
        /// The lock keeps two checks from building managers at the same time. Any existing manager
        /// is disposed first, then a new one connects. With checkAvailability true, the version
        /// comparison runs only if the server reports the update as available. Connection and
        /// version errors become ServerVersionFailed, and cancellation before the check only
        /// disposes the manager. Any other failure, such as reading the credentials, becomes
        /// ClientUpdateError.
        /// </summary>
        public void CheckClientIsUpToDate(ConnectionParams serverParams, CancellationToken token, bool checkAvailability)
        {
            lock (_lockObj)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    ConnectionCredentials connectionCreds = ConnectionCredentials.GetConnectionCredentials(serverParams);

                    try
                    {
                        _clientUpdateManager?.Dispose();
                        _clientUpdateManager = new ClientUpdateManager(connectionCreds.GetConnectionString(), connectionCreds.GetConnectionProxy(),
                                                                        _chunkSizeStrategy, _currentVersion, _updateListener, _updatableApp);

                        Version serverVersion = _clientUpdateManager.GetServerVersion();

                        if (!checkAvailability || _clientUpdateManager.CheckUpdateAvailability()) //Обновление не доступно если сервер в процессе перехода на другую версию
                        {
                            _clientUpdateManager.CheckIfClientIsUpToDate(serverVersion);
                        }
                    }
                    catch (Exception e)
                    {
                        _updateListener.ServerVersionFailed(e.Message);
                    }
                }
                catch (OperationCanceledException)
                {
                    _clientUpdateManager?.Dispose();
                }
                catch (Exception e)
                {
                    _updateListener.ClientUpdateError(e);
                }
            }
        }

        /// <summary>
        /// Hides the panel by replacing it with default fields; the manager and its state are left
        /// as they are.
        /// </summary>
        public void DismissNotification()
        {
            PanelFields = new ClientUpdatePanelFields();
        }

        private void RaiseUpdateRequired()
        {
            if (UpdateRequired != null)
                UpdateRequired(this, EventArgs.Empty);
        }

        private void RaiseUpdateFailed()
        {
            if (UpdateFailed != null)
                UpdateFailed(this, EventArgs.Empty);
        }
    }
}
