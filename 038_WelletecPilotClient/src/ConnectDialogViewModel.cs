/*
 * Keeps an editable copy of the stored connection settings and rebuilds a ConnectionParams only on
 * demand in SpecifySettings. Both submit and sign-on use that rebuild. Every field setter reruns
 * ValidateSettings, which sets SettingsIsValid and with it the submit command's enabled state.
 * Changing Server also starts a background request through the validation strategy. Its answer
 * sets OidcAuthority, which may switch the active tab. Passwords are read from the view's password
 * holders only when settings are built; the placeholder put into a holder marks a stored password
 * the user left untouched.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Installer.Dialogs.Views;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The connection settings dialog: server address with the database, login, password, proxy and
    /// single sign-on. Submitting hands the new settings to the settings store (through the open
    /// files check when one is given); stored passwords are never shown, a placeholder stands for
    /// them and is read as "unchanged".
    /// </summary>
    internal class ConnectDialogViewModel : PropertyChangedBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectDialogViewModel));

        /// <summary>
        /// Written into a password holder when a stored password exists. SpecifySettings compares
        /// the typed text against it and keeps the stored value when they match.
        /// </summary>
        private const string DUMMY_PASSWORD = "1234567890";

        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly IPasswordHolder _userPasswordHolder;
        private readonly IPasswordHolder _proxyPasswordHolder;
        private readonly ServerUriValidationStrategyBase _serverUriValidationStrategy;
        private readonly IOidcAuthHandler _oidcAuthHandler;
        private readonly Action<Action> _openFilesValidation;
        /// <summary>
        /// The dialog's own proxy copy. Values are copied field by field in from the stored
        /// settings and out to the built settings, never shared by reference.
        /// </summary>
        private readonly ProxyParams _proxy = new ProxyParams();
        private readonly DelegateCommand<Window> _submitCommand;
        private readonly DelegateCommand<Window> _cancelCommand;
        private readonly DelegateCommand<Window> _authOidcCommand;
        private readonly DelegateCommand<Window> _logoutOidcCommand;
        /// <summary>
        /// Holds the stored or last typed user password. It stays in the view model; only the
        /// placeholder reaches the password box.
        /// </summary>
        private SecureString _password;
        private string _server;
        private string _login;
        private bool _settingsIsValid;
        private string _oidcAuthority;
        private bool _isOidcTabActive;
        private bool _isAuthOidcInProgress;
        /// <summary>
        /// The base address of the last server info request, used both to skip repeated requests
        /// and to drop stale answers.
        /// </summary>
        private string _lastServerUrl;

        public ConnectDialogViewModel(IConnectionSettingsStore connectionSettingsStore, IPasswordHolder userPasswordHolder, IPasswordHolder proxyPasswordHolder,
            ServerUriValidationStrategyBase serverUriValidationStrategy, IOidcAuthHandler oidcAuthHandler, Action<Action> openFilesValidation,
            string serverNameCaption, string serverUriExample)
        {
            // Only the store is checked. userPasswordHolder must not be null either, because
            // ValidateSettings at the end of this constructor reads it; the proxy holder may be
            // null.
            if (connectionSettingsStore == null) throw new ArgumentNullException(nameof(connectionSettingsStore));
            _connectionSettingsStore = connectionSettingsStore;
            _userPasswordHolder = userPasswordHolder;
            _proxyPasswordHolder = proxyPasswordHolder;
            _serverUriValidationStrategy = serverUriValidationStrategy;
            _oidcAuthHandler = oidcAuthHandler;
            _openFilesValidation = openFilesValidation;
            ServerNameCaption = serverNameCaption;
            ServerUriExample = serverUriExample;

            // With no saved settings the dialog opens on defaults.
            var connectionParams = connectionSettingsStore.ConnectionSettings ?? new ConnectionParams();
            NeedSavePassword = connectionParams.NeedSavePassword;
            _login = connectionParams.UserName ?? string.Empty;
            _server = connectionParams.Server ?? string.Empty;
            // When sign-on was saved, no stored password is kept, so switching to password login
            // requires typing one.
            _password = connectionParams.UseOidc ? null : connectionParams.Password;
            // The placeholder goes in only when a login and a non-empty password both exist.
            if (!string.IsNullOrEmpty(_login) && _password != null && _password.Length > 0)
                _userPasswordHolder.Password = DUMMY_PASSWORD.ConvertToSecureString();

            // The proxy is copied field by field, so dialog edits never touch the stored settings
            // object until a submit replaces it.
            var proxy = connectionParams.Proxy ?? new ProxyParams();
            _proxy.IsRequired = proxy.IsRequired;
            _proxy.Url = proxy.Url;
            _proxy.Port = proxy.Port;
            _proxy.IsAuthRequired = proxy.IsAuthRequired;
            _proxy.UserName = proxy.UserName;
            _proxy.Password = proxy.Password;
            if (!string.IsNullOrEmpty(_proxy.UserName) && _proxyPasswordHolder != null)
                _proxyPasswordHolder.Password = DUMMY_PASSWORD.ConvertToSecureString();

            _submitCommand = new DelegateCommand<Window>(Submit, w => SettingsIsValid);
            _cancelCommand = new DelegateCommand<Window>(w => w?.CloseWithResult(false));
            // The auth command is fire-and-forget; AuthOidc catches its own failures. It is
            // enabled only while an authority is known and no sign-on runs, so a second click
            // cannot start a parallel one.
            _authOidcCommand = new DelegateCommand<Window>(w => { var _ = AuthOidc(w); }, w => OidcAuthority != null && !IsAuthOidcInProgress);
            _logoutOidcCommand = new DelegateCommand<Window>(w => { var _ = LogoutOidc(); });
            // Run last so the commands and fields these calls touch already exist.
            // ValidateSettings sets the initial enabled state of submit.
            UpdateServerInfo();
            ValidateSettings();
        }

        public string ServerNameCaption { get; private set; }

        public string ServerUriExample { get; private set; }

        public string Server
        {
            get { return _server; }
            set
            {
                // Null from the binding becomes empty, so ServerAdjusted and validation need no
                // null checks.
                _server = value ?? string.Empty;
                NotifyOfPropertyChange(nameof(Server));
                ValidateSettings();
                // Each keystroke may call this, but a request is sent only when the base address
                // changes.
                UpdateServerInfo();
            }
        }

        /// <summary>
        /// Backslashes become forward slashes, so "srv\db" is sent as "srv/db".
        /// </summary>
        private string ServerAdjusted => Server.Replace("\\", "/");

        public string Login
        {
            // Trimmed on read, so validation and saved settings never see surrounding spaces,
            // while _login keeps the raw text.
            get { return _login.Trim(); }
            set
            {
                _login = value ?? string.Empty;
                NotifyOfPropertyChange(nameof(Login));
                // Whether a password is asked depends on the login's form, so visibility is
                // re-announced on every change.
                NotifyOfPropertyChange(nameof(IsPasswordVisible));
                ValidateSettings();
            }
        }

        private string LoginAdjusted => Login.Replace("/", "\\");

        /// <summary>
        /// A domain user signs in with the account's own credentials, so no password is asked.
        /// </summary>
        public bool IsPasswordVisible => !LoginAdjusted.IsDomainUser();

        /// <summary>
        /// Raises no change and triggers no validation. It is read only when settings are built.
        /// </summary>
        public bool NeedSavePassword { get; set; }

        public bool IsProxyRequired
        {
            get { return _proxy.IsRequired; }
            set { _proxy.IsRequired = value; NotifyOfPropertyChange(nameof(IsProxyRequired)); ValidateSettings(); }
        }

        public string ProxyUrl
        {
            get { return _proxy.Url; }
            // The URL, port and user name setters only revalidate; they raise no property change.
            set { _proxy.Url = value; ValidateSettings(); }
        }

        public int ProxyPort
        {
            get { return _proxy.Port; }
            set { _proxy.Port = value; ValidateSettings(); }
        }

        public bool IsProxyAuthRequired
        {
            get { return _proxy.IsAuthRequired; }
            set { _proxy.IsAuthRequired = value; NotifyOfPropertyChange(nameof(IsProxyAuthRequired)); ValidateSettings(); }
        }

        public string ProxyUserName
        {
            get { return _proxy.UserName; }
            set { _proxy.UserName = value; ValidateSettings(); }
        }

        public IOidcAuthHandler OidcAuthHandler => _oidcAuthHandler;

        /// <summary>
        /// The single sign-on authority the server names; null when it offers none.
        /// </summary>
        public string OidcAuthority
        {
            get { return _oidcAuthority; }
            private set
            {
                // The tab choice is based on the stored settings, not the dialog's current fields.
                var connectionParams = _connectionSettingsStore.ConnectionSettings;
                // The server starts offering sign-on: it is chosen when the saved settings use it or
                // are not complete; the offer gone, it is left.
                if (_oidcAuthority == null && value != null && (connectionParams == null || connectionParams.UseOidc || !connectionParams.IsValid()))
                    IsOidcTabActive = true;
                if (_oidcAuthority != null && value == null)
                    IsOidcTabActive = false;
                _oidcAuthority = value;
                NotifyOfPropertyChange(nameof(OidcAuthority));
                NotifyOfPropertyChange(nameof(IsOidcAvailable));
                _authOidcCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsOidcAvailable => OidcAuthority != null;

        public bool IsOidcTabActive
        {
            get { return _isOidcTabActive; }
            // Switching tabs revalidates because the two tabs require different fields.
            set { _isOidcTabActive = value; NotifyOfPropertyChange(nameof(IsOidcTabActive)); ValidateSettings(); }
        }

        public bool IsAuthOidcInProgress
        {
            get { return _isAuthOidcInProgress; }
            // Refreshes the auth command so it stays disabled while a sign-on runs.
            private set { _isAuthOidcInProgress = value; NotifyOfPropertyChange(nameof(IsAuthOidcInProgress)); _authOidcCommand.RaiseCanExecuteChanged(); }
        }

        public bool SettingsIsValid
        {
            get { return _settingsIsValid; }
            private set
            {
                _settingsIsValid = value;
                NotifyOfPropertyChange(nameof(SettingsIsValid));
                _submitCommand?.RaiseCanExecuteChanged();
            }
        }

        public ICommand SubmitCommand => _submitCommand;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand AuthOidcCommand => _authOidcCommand;

        public ICommand LogOutOidcCommand => _logoutOidcCommand;

        /// <summary>
        /// Called on each change of a field, and by the view when a password box changes. With sign-on
        /// chosen, only the address counts; the proxy counts only when it is required.
        /// </summary>
        public void ValidateSettings()
        {
            // The adjusted address is validated, so "srv\db" and "srv/db" are judged alike.
            var serverValid = _serverUriValidationStrategy.Validate(ServerAdjusted);
            if (IsOidcTabActive)
            {
                SettingsIsValid = serverValid && ValidateProxy();
                return;
            }

            SettingsIsValid = serverValid
                              && LoginAdjusted.Trim() != string.Empty
                              && (!IsPasswordVisible || !string.IsNullOrEmpty(_userPasswordHolder.Password.ConvertToUnsecureString()))
                              && ValidateProxy();
        }

        private bool ValidateProxy()
        {
            if (!_proxy.IsRequired)
                return true;
            // Ports must be in 1..65535. For example, URL "proxy" with port 0 fails; port 8080
            // with proxy authentication and a blank user name also fails.
            if (string.IsNullOrWhiteSpace(_proxy.Url) || _proxy.Port <= 0 || _proxy.Port > 65535)
                return false;
            return !_proxy.IsAuthRequired || !string.IsNullOrWhiteSpace(_proxy.UserName);
        }

        private void UpdateServerInfo()
        {
            // The task is discarded; UpdateServerInfoAsync catches its own failures.
            var _ = UpdateServerInfoAsync();
        }

        /// <summary>
        /// Asks the server whether it offers single sign-on, once for each base address; the answer
        /// of an address typed over since is dropped.
        /// </summary>
        private async Task UpdateServerInfoAsync()
        {
            var serverUrl = GetServerUrl();
            // Null means the text does not yet form a URL. A base address equal to the last one
            // means there is nothing new to ask.
            if (string.IsNullOrEmpty(serverUrl) || serverUrl == _lastServerUrl)
                return;
            // Set before awaiting, so a later call with another address marks this request stale.
            _lastServerUrl = serverUrl;
            try
            {
                var serverInfo = await _serverUriValidationStrategy.RequestPilotServerInfoAsync(serverUrl);
                // After the await, the answer is used only if no other address was typed
                // meanwhile.
                if (serverUrl == _lastServerUrl)
                    OidcAuthority = serverInfo?.OidcAuthorityName;
            }
            catch (Exception ex)
            {
                // A failure for the current address clears the authority, which through its setter
                // leaves the sign-on tab.
                if (serverUrl == _lastServerUrl)
                    OidcAuthority = null;
                Logger.Info("RequestPilotServerInfo failure", ex);
            }
        }

        private string GetServerUrl()
        {
            try
            {
                var url = SpecifySettings().Url();
                return new UriBuilder { Host = url.Host, Scheme = url.Scheme, Port = url.Port }.Uri.AbsoluteUri;
            }
            catch
            {
                return null;
            }
        }

        private void Submit(Window window)
        {
            // With a callback, ApplyNewSettings is handed over as the action to run. The callback
            // decides whether it runs, and the window still closes with true once the callback
            // returns.
            if (_openFilesValidation != null)
                _openFilesValidation(ApplyNewSettings);
            else
                ApplyNewSettings();

            window?.CloseWithResult(true);
        }

        private void ApplyNewSettings()
        {
            try
            {
                // Logged and rethrown. When called directly, the exception leaves Submit before
                // the window closes.
                _connectionSettingsStore.ConnectionSettings = SpecifySettings();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// After sign-on the dialog closes without a submit: the sign-on handler holds the session.
        /// </summary>
        private async Task AuthOidc(Window window)
        {
            try
            {
                // Set before awaiting to disable the command. The finally block resets it even on
                // failure.
                IsAuthOidcInProgress = true;
                // Uses the dialog's current values, including unsubmitted edits, without saving
                // them to the store.
                await _oidcAuthHandler.AuthOidcAsync(SpecifySettings());
                window?.CloseWithResult(false);
            }
            catch (Exception e)
            {
                // On failure the dialog stays open, and the error is logged at info level only.
                Logger.Info("OIDC sign-on failure", e);
            }
            finally
            {
                IsAuthOidcInProgress = false;
            }
        }

        private async Task LogoutOidc()
        {
            try
            {
                await _oidcAuthHandler.LogoutOidcAsync();
            }
            catch (Exception e)
            {
                Logger.Info("OIDC sign-out failure", e);
            }
        }

        /// <summary>
        /// The settings as the dialog holds them; a password box still holding the placeholder keeps
        /// the stored password, and a domain user gets none.
        /// </summary>
        private ConnectionParams SpecifySettings()
        {
            // Side effect: a typed password replaces _password, so later calls keep it even if the
            // holder is reset to the placeholder.
            var typed = _userPasswordHolder.Password;
            if (typed != null && !string.Equals(typed.ConvertToUnsecureString(), DUMMY_PASSWORD))
                _password = typed;
            // The proxy holder is optional, hence the null check.
            if (_proxyPasswordHolder?.Password != null && !string.Equals(_proxyPasswordHolder.Password.ConvertToUnsecureString(), DUMMY_PASSWORD))
                _proxy.Password = _proxyPasswordHolder.Password;

            // A domain user gets an empty SecureString rather than null.
            var connection = new ConnectionParams
            {
                Server = ServerAdjusted,
                UserName = LoginAdjusted,
                UseOidc = IsOidcTabActive,
                Password = IsPasswordVisible ? _password : new SecureString(),
                NeedSavePassword = NeedSavePassword
            };
            connection.Proxy.IsRequired = _proxy.IsRequired;
            connection.Proxy.Url = _proxy.Url;
            connection.Proxy.Port = _proxy.Port;
            connection.Proxy.IsAuthRequired = _proxy.IsAuthRequired;
            connection.Proxy.UserName = _proxy.UserName;
            connection.Proxy.Password = _proxy.Password;
            return connection;
        }
    }
}
