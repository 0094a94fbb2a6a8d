/*
 * A view model for a connection dialog that edits the server address, login, password, proxy and
 * OIDC sign-in, and writes the result to an IConnectionSettingsStore on submit. The constructor
 * loads the saved settings, caches their passwords and puts a fixed marker password into the
 * password holders, so the saved secret is not shown in the UI. SpecifySettings builds a fresh
 * ConnectionParams from the fields, replacing the cached passwords only when a holder no longer
 * holds the marker. Edits to the server or login re-run ValidateSettings, which updates
 * SettingsIsValid. Server edits also start a background server-info request whose OIDC authority
 * decides whether the OIDC tab is shown as active.
 */
using Welletec.Pilot.Installer.Dialogs.Views;
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.ThreeDStorageLinux.ViewModels;
using log4net;
using ReactiveUI;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using System.Net;
using System.Security;
using System.Diagnostics;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    public class ConnectionDialogViewModel : ViewModelBase, ISingleValidationErrorHandler, IActivatableViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectionDialogViewModel));

        public ViewModelActivator Activator { get; }
        /// <summary>
        /// Each command takes the dialog window so it can close it with a result.
        /// </summary>
        private ReactiveCommand<PilotDialog, Unit> _submitCommand, _cancelCommand, _authOidcCommand, _logoutOidcCommand;
        private readonly IOidcAuthHandler _oidcAuthHandler;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly IPasswordHolder _userPasswordHolder;
        private readonly IPasswordHolder _proxyPasswordHolder;
        private readonly IServerUriValidationStrategy _serverUriValidationStrategy;
        private readonly ProxyParams _proxy = new ProxyParams();
        private ProxyViewModel _proxyViewModel;
        private readonly Action<Action> _openFilesValidation;
        private string _server;
        private string _login;
        private bool _needSavePassword;
        private bool _settingsIsValid;
        private string _oidcAuthority;
        private bool _isOidcTabActive;
        private bool _isAuthOidcInProgress;

        public ProxyViewModel ProxyViewModel
        {
            get => _proxyViewModel;
            set => _proxyViewModel = value;
        }

        public ConnectionDialogViewModel(IConnectionSettingsStore connectionSettingsStore, IPasswordHolder userPasswordHolder,
            IPasswordHolder proxyPasswordHolder, IServerUriValidationStrategy serverUriValidationStrategy, IOidcAuthHandler oidcAuthHandler, Action<Action> openFilesValidation)
        {
            _connectionSettingsStore = connectionSettingsStore;
            _userPasswordHolder = userPasswordHolder;
            _userPasswordHolder.Password = connectionSettingsStore.ConnectionSettings?.Password;
            _needSavePassword = true;
            ServerNameCaption = "Server and database names";
            _proxyPasswordHolder = proxyPasswordHolder;
            _serverUriValidationStrategy = serverUriValidationStrategy;
            _openFilesValidation = openFilesValidation;
            _oidcAuthHandler = oidcAuthHandler;
            var connectionParams = connectionSettingsStore.ConnectionSettings;
            NeedSavePassword = connectionParams?.NeedSavePassword ?? true;
            _login = connectionParams?.UserName ?? string.Empty;
            _server = connectionParams?.Server ?? string.Empty;
            // Carry pswd from previously saved settings to prevent loss of password during further saving.
            if (connectionParams?.UseOidc != true &&
                connectionParams?.Password?.Length > 0)
                _pswd = connectionParams.Password;
            else
                _pswd = SecureStringEx.ConvertToSecureString(DUMMY_PASSWORD);
            // Must run before ValidateSettings below, which reads ProxyViewModel.
            InitProxy(connectionParams);
            _checkServerAvailabilityCommand = ReactiveCommand.Create(CheckServerAvailability);
            // With a saved login, the user holder shows the marker instead of the real password.
            // SpecifySettings then keeps _pswd until the user types something else.
            if (!string.IsNullOrEmpty(_login) && _pswd != null)
            {
                userPasswordHolder.Password = SecureStringEx.ConvertToSecureString(DUMMY_PASSWORD);
            }

            _submitCommand = ReactiveCommand.Create<PilotDialog>(Submit);
            _cancelCommand = ReactiveCommand.Create<PilotDialog>(Cancel);
            _authOidcCommand = ReactiveCommand.CreateFromTask<PilotDialog>(AuthOidc);
            _logoutOidcCommand = ReactiveCommand.CreateFromTask<PilotDialog>(LogoutOidc);
            // Runs in the background; the constructor does not wait for the OIDC authority.
            UpdateServerInfo();
            ValidateSettings();
        }

        public ConnectionDialogViewModel()
        {
        }

        private string _lastServerUrl;
        private ReactiveCommand<Unit, Unit> _checkServerAvailabilityCommand;

        /// <summary>
        /// Fire-and-forget: the task is discarded, so the async method catches its own exceptions.
        /// </summary>
        private void UpdateServerInfo()
        {
            _ = UpdateServerInfoAsync();
        }

        private async Task UpdateServerInfoAsync()
        {
            var serverUrl = GetServerUrl();
            // A null URL (settings could not be built) or an unchanged one sends no request, so
            // retyping the path of the same host does not query again.
            if (string.IsNullOrEmpty(serverUrl) || serverUrl == _lastServerUrl) return;
            _lastServerUrl = serverUrl;
            try
            {
                var serverInfo = await _serverUriValidationStrategy.RequestPilotServerInfoAsync(serverUrl);
                OidcAuthority = serverInfo.OidcAuthorityName;
            }
            catch (Exception ex)
            {
                // Clears the authority only if no newer URL was requested meanwhile, so a late
                // failure does not wipe a newer result. A WebException is then dropped silently,
                // and any other failure is logged at Info level.
                if (serverUrl == _lastServerUrl)
                    OidcAuthority = null;
                if (ex is WebException) return;
                LogManager.GetLogger(typeof(ConnectionDialogViewModel)).Info("RequestPilotServerInfo failure", ex);
                return;
            }
        }

        private string GetServerUrl()
        {
            try
            {
                var specifySettings = SpecifySettings();
                Uri url = specifySettings.Url();
                var uriBuilder = new UriBuilder
                {
                    Host = url.Host,
                    Scheme = url.Scheme,
                    Port = url.Port
                };
                return uriBuilder.Uri.AbsoluteUri;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Proxy settings are copied from the saved settings (empty ones when nothing is saved yet)
        /// when there is a proxy password holder. Otherwise no ProxyViewModel is created here.
        /// </summary>
        private void InitProxy(ConnectionParams connectionParams)
        {
            if (_proxyPasswordHolder == null) return;

            // With nothing saved, empty ConnectionParams supply the initial proxy values.
            connectionParams ??= new ConnectionParams();

            _proxy.IsAuthRequired = connectionParams.Proxy.IsAuthRequired;
            _proxy.Port = connectionParams.Proxy.Port;
            _proxy.IsRequired = connectionParams.Proxy.IsRequired;
            _proxy.Url = connectionParams.Proxy.Url;
            _proxy.UserName = connectionParams.Proxy.UserName;
            if (!string.IsNullOrEmpty(_proxy.UserName))
                _proxyPasswordHolder.Password = SecureStringEx.ConvertToSecureString(DUMMY_PASSWORD);

            _proxyViewModel = new ProxyViewModel(_proxy, _proxyPasswordHolder);
            // Proxy edits re-run the whole validation, keeping SettingsIsValid in sync with the
            // proxy fields.
            _proxyViewModel.IsValidSettingsChanged += (o, e) => ValidateSettings();
        }

        public string ServerNameCaption { get; private set; }

        public string Server
        {
            get => _server;
            set
            {
                // Raises change notification before revalidating and refreshing server info, so
                // both see the new value.
                this.RaiseAndSetIfChanged(ref _server, value);
                ValidateSettings();
                UpdateServerInfo();
            }
        }

        public string Servers { get; set; }

        public string ServerAdjusted
        {
            // For example, "host\db" becomes "host/db"; this is the form that is validated and
            // saved.
            get { return Server.Replace("\\", "/"); }
        }

        public string Login
        {
            // Returns the trimmed value, so surrounding spaces never reach LoginAdjusted or the
            // saved settings.
            get => _login.Trim();
            set
            {
                _login = value;
                ValidateSettings();
            }
        }

        public IOidcAuthHandler OidcAuthHandler => _oidcAuthHandler;

        public string OidcAuthority
        {
            get => _oidcAuthority;
            private set
            {
                // Runs before the field is assigned, so it receives the previous authority.
                UpdateOidcTabControl(_oidcAuthority, value);
                _oidcAuthority = value;
                OnPropertyChanged(nameof(OidcAuthority));
            }
        }

        /// <summary>
        /// The OIDC tab is activated only when an authority appears. It also requires no saved
        /// settings, saved settings that used OIDC, or saved settings that fail IsValid. When the
        /// authority disappears, the tab is deactivated. Switching from one non-null authority to
        /// another changes nothing.
        /// </summary>
        void UpdateOidcTabControl(string oldOidcAuthority, string newOidcAuthority)
        {
            var connectionParams = _connectionSettingsStore.ConnectionSettings;
            if (oldOidcAuthority == null && newOidcAuthority != null)
            {
                if (connectionParams == null || connectionParams.UseOidc || !connectionParams.IsValid())
                    IsOidcTabActive = true;
            }
            if (oldOidcAuthority != null && newOidcAuthority == null)
            {
                IsOidcTabActive = false;
            }
        }

        public bool NeedSavePassword
        {
            get => _needSavePassword;
            set => _needSavePassword = value;
        }

        public string LoginAdjusted
        {
            get { return Login.Replace("/", "\\"); }
        }

        public ICommand SubmitCommand => _submitCommand;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand LogOutOidcCommand => _logoutOidcCommand;

        public ICommand AuthOidcCommand => _authOidcCommand;

        public bool IsPasswordVisible
        {
            get
            {
                // Reading this property has a side effect: for a domain login it empties the user
                // password holder. ValidatePassword then accepts it without a password.
                var isDomainUser = DomainHelper.IsDomainUser(LoginAdjusted);
                if (isDomainUser)
                    _userPasswordHolder.Password = new SecureString();
                return !isDomainUser;
            }
        }

        internal void ValidateSettings()
        {

            // Checks run in order and short-circuit: server, login, password, then the proxy,
            // which only counts when a proxy is required.
            var validSettings = _serverUriValidationStrategy.Validate(ServerAdjusted)
                                && ValidateLogin(LoginAdjusted)
                                && ValidatePassword()
                                && (!ProxyViewModel.IsProxyRequired || ProxyViewModel.IsValidSettings);

            SettingsIsValid = validSettings;
        }

        private void Submit(PilotDialog window)
        {
            if (_openFilesValidation != null)
            {
                Logger.Info("Open files Validation");
                // ApplyNewSettings is handed over as a callback, so whether and when it runs
                // depends on that delegate. The window closes with true once the delegate returns.
                _openFilesValidation(ApplyNewSettings);
            }
            else
            {
                ApplyNewSettings();
            }

            window.CloseWithResult(true);
        }

        private void Cancel(PilotDialog window)
        {
            window.CloseWithResult(false);
        }

        private async Task AuthOidc(PilotDialog window)
        {
            try
            {
                IsAuthOidcInProgress = true;
                await _oidcAuthHandler.AuthOidcAsync(SpecifySettings());
                // A successful sign-in closes the dialog with false; a failure leaves it open and
                // passes the message to Error.
                window.CloseWithResult(false);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                // Runs on success and failure, so the in-progress flag is always cleared.
                IsAuthOidcInProgress = false;
            }

        }
        private async Task LogoutOidc(PilotDialog window)
        {
            try
            {
                await _oidcAuthHandler.LogoutOidcAsync();
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        public bool IsOidcTabActive
        {
            get => _isOidcTabActive;
            set
            {
                _isOidcTabActive = value;
                OnPropertyChanged(nameof(IsOidcTabActive));
            }
        }

        public bool IsAuthOidcInProgress
        {
            get => _isAuthOidcInProgress;
            set
            {
                _isAuthOidcInProgress = value;
                OnPropertyChanged(nameof(IsAuthOidcInProgress));
            }
        }

        private void ApplyNewSettings()
        {
            try
            {
                Logger.Info("Specify Settings");
                var newConnectionSettings = SpecifySettings();
                _connectionSettingsStore.ConnectionSettings = newConnectionSettings;
                Logger.Info("Apply End");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Rethrown after logging, so the failure reaches Submit or the open-files
                // delegate, and the settings are not stored.
                throw;
            }
        }
        private const string DUMMY_PASSWORD = "1234567890";


        /// <summary>
        /// Besides building the params, this updates _pswd and _proxy.Password whenever a holder
        /// contains anything other than the marker. Holders still showing the marker keep the
        /// cached passwords.
        /// </summary>
        private ConnectionParams SpecifySettings()
        {
            var connection = new ConnectionParams { Server = ServerAdjusted };
            if (!string.Equals(SecureStringEx.ConvertToUnsecureString(_userPasswordHolder.Password), DUMMY_PASSWORD))
            {
                _pswd = _userPasswordHolder.Password;
            }
            // The active tab, not the presence of an authority, decides whether the saved settings
            // use OIDC.
            connection.UseOidc = IsOidcTabActive;
            connection.Password = _pswd;

            connection.UserName = LoginAdjusted;

            connection.Proxy.IsRequired = _proxy.IsRequired;
            connection.Proxy.Url = _proxy.Url;
            connection.Proxy.Port = _proxy.Port;
            connection.Proxy.IsAuthRequired = _proxy.IsAuthRequired;
            connection.Proxy.UserName = _proxy.UserName;

            connection.NeedSavePassword = _needSavePassword;
            if (
                !string.Equals(SecureStringEx.ConvertToUnsecureString(_proxyPasswordHolder.Password), DUMMY_PASSWORD))
            {
                _proxy.Password = _proxyPasswordHolder.Password;
            }
            connection.Proxy.Password = _proxy.Password;
            return connection;
        }

        private bool ValidatePassword()
        {
            if (!IsPasswordVisible)
                return true;

            // An empty or null password fails for non-domain logins.
            return !string.IsNullOrEmpty(_userPasswordHolder.Password.ConvertToUnsecureString());
        }

        private bool ValidateLogin(string login)
        {
            // A whitespace-only login fails.
            return login.Trim() != string.Empty;
        }

        public bool SettingsIsValid
        {
            get => _settingsIsValid;
            set
            {
                _settingsIsValid = value;
                OnPropertyChanged(nameof(SettingsIsValid));
            }
        }

        private SecureString _pswd;

        public string Error
        {
            set
            {
                // Do nothing.
            }
        }

        public ICommand CheckServerAvailabilityCommand => _checkServerAvailabilityCommand;

        private void CheckServerAvailability()
        {
            // The returned params are not used; the call only refreshes the cached passwords. The
            // process is started from the store's own connection string, and the returned Process
            // is disposed if there is one.
            SpecifySettings();
            Process.Start(_connectionSettingsStore.GetConnectionString())?.Dispose();
        }
    }
}
