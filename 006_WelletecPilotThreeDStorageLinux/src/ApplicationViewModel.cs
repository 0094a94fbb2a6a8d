/*
 * Acts as the connection view for the Linux client. The connection state and its texts are
 * bindable properties that raise change notifications through ReactiveUI only when a value
 * actually changes. The two commands route to injected services: one asks for authorisation and
 * the other asks the application to exit. The view callbacks are empty here, and several are
 * virtual so a derived model can give them behaviour.
 */
using System;
using System.Reactive;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.ViewModels;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    /// <summary>
    /// The client's application view model: the connection view that ConnectionViewController
    /// drives (state, texts, the signed-in login), read by the tray, and the commands the tray
    /// offers before the drive's own are there.
    /// </summary>
    internal class ApplicationViewModel : ViewModelBase, IConnectionView
    {
        private readonly IAuthorisationRequest _authorisationRequest;
        private ClientConnectionState _clientConnectionState;
        private string _connectionStateText;
        private string _serverUrlText;
        private string _connectionErrorText;
        private string _licenseErrorText;
        private string _login;

        public ApplicationViewModel(ISupportExit supportExit, IAuthorisationRequest authorisationRequest)
        {
            // Kept for RequestAuth, which the settings command and outside callers both use.
            _authorisationRequest = authorisationRequest;
            // ReactiveCommand.Create wraps a synchronous action as a command that takes and
            // returns Unit.
            ShowConnectionSettingsCommand = ReactiveCommand.Create(RequestAuth);
            ExitCommand = ReactiveCommand.Create(supportExit.RequestExit);
        }

        public ReactiveCommand<Unit, Unit> ShowConnectionSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> ExitCommand { get; }

        public virtual ClientConnectionState ClientConnectionState
        {
            get => _clientConnectionState;
            // Virtual so a derived model can react to state changes; RaiseAndSetIfChanged raises
            // only when the value differs.
            set => this.RaiseAndSetIfChanged(ref _clientConnectionState, value);
        }

        public string ConnectionStateText
        {
            get => _connectionStateText;
            set => this.RaiseAndSetIfChanged(ref _connectionStateText, value);
        }

        public string ServerUrlText
        {
            get => _serverUrlText;
            set => this.RaiseAndSetIfChanged(ref _serverUrlText, value);
        }

        public virtual string ConnectionErrorText
        {
            get => _connectionErrorText;
            set => this.RaiseAndSetIfChanged(ref _connectionErrorText, value);
        }

        public string LicenseErrorText
        {
            get => _licenseErrorText;
            set => this.RaiseAndSetIfChanged(ref _licenseErrorText, value);
        }

        /// <summary>
        /// The login of the connection settings the client is connected with.
        /// </summary>
        public string Login
        {
            get => _login;
            set => this.RaiseAndSetIfChanged(ref _login, value);
        }

        /// <summary>
        /// A plain auto-property: setting it raises no change notification, unlike the properties
        /// above.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Does nothing here; a derived model may override it.
        /// </summary>
        public virtual void CheatedLicense()
        {
        }

        public virtual void CheckClientIsUpToDate()
        {
        }

        public virtual void ForceOfflineMode()
        {
        }

        /// <summary>
        /// Not virtual and empty, so calling it has no effect.
        /// </summary>
        public void HideUpdatePanel()
        {
        }

        /// <summary>
        /// Public, so it can be called directly as well as through ShowConnectionSettingsCommand.
        /// </summary>
        public void RequestAuth()
        {
            _authorisationRequest.RequestAuth();
        }
    }
}
