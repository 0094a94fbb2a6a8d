/*
 * Drives the tray through the connection listener rather than a server. The client's address is
 * port 1 on the loopback address, where the tests expect no server to answer. Each test creates
 * the context, raises ConnectionError and optionally Connected, and runs the UI dispatcher. It
 * then reads the view model's state and the tray's tooltip. Tooltip line breaks are turned into
 * "\n" before comparing, so the expected text holds on any platform's newline.
 */
using System;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.ThreeDStorageLinux;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Data;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The Linux client's tray (006) as App.Connect joins it: 006's connection controller drives
    /// the application view model and the tray; the tray's icon and tooltip follow the connection.
    /// </summary>
    public class LinuxClientTrayTests
    {
        /// <summary>
        /// A single fake supplies settings, error handling, exit and authorisation requests. It is
        /// passed for several constructor parameters at once.
        /// </summary>
        private sealed class Client : IApplicationSettingsProvider, IExceptionListener,
            Welletec.Pilot.Client.Tools.ISupportExit, IAuthorisationRequest
        {
            public IApplicationSettings Settings { get; } = new LinuxApplicationSettings
            {
                ConnectionSettings = new ConnectionParams { Server = "http://127.0.0.1:1/pilot", UserName = "user1", Password = "secret".ConvertToSecureString() }
            };
            public string DriveLabel => "Pilot-Storage";
            public string ProductName => "Pilot-Storage";
            public void SaveSettings() { }
            public bool HandleError(Exception ex) => true;
            public void RequestExit() { }
            public void RequestAuth() { }
        }

        [AvaloniaFact]
        public void The_tray_shows_the_connection_error_with_the_login_then_the_online_state()
        {
            var client = new Client();
            var listener = new ProjectionsRepository.ConnectionListener();
            // Login is set here because the tooltip appends " - user1" to the state text.
            var view = new ApplicationViewModel(client, client) { Login = "user1" };
            // The tray posts its updates through the UI-thread dispatcher, so they show only after
            // RunJobs. The context wrapper gets a dummy dispatcher instead.
            var tray = new LinuxTrayController(view, new UiThreadDispatcher());
            var controller = new ConnectionViewController(view, listener, client,
                new LinuxContextWrapper(listener, client, new DummyDispatcher()), tray);

            // CreateContext must run before the listener raises events for the controller to react
            // to them.
            controller.CreateContext();
            listener.ConnectionError(new Exception("the server refused"));
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(ClientConnectionState.Error, view.ClientConnectionState);
            Assert.NotNull(tray.TrayIcon.Icon);
            // The expected tooltip has three lines: the product name, the no-connection text with
            // the login, and the error message.
            Assert.Equal($"Pilot\n{ThreeDStorageLinux.Properties.Resources.NoConnection} - user1\nthe server refused",
                tray.TrayIcon.ToolTipText.Replace(Environment.NewLine, "\n"));
        }

        [AvaloniaFact]
        public void The_tray_drops_the_connection_error_once_the_client_is_online_again()
        {
            var client = new Client();
            var listener = new ProjectionsRepository.ConnectionListener();
            var view = new ApplicationViewModel(client, client) { Login = "user1" };
            var tray = new LinuxTrayController(view, new UiThreadDispatcher());
            var controller = new ConnectionViewController(view, listener, client,
                new LinuxContextWrapper(listener, client, new DummyDispatcher()), tray);

            controller.CreateContext();
            listener.ConnectionError(new Exception("the server refused"));
            // Connected follows the error, so the state becomes Online and the tooltip drops back
            // to two lines without the error text.
            listener.Connected();
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(ClientConnectionState.Online, view.ClientConnectionState);
            Assert.Equal($"Pilot\n{ThreeDStorageLinux.Properties.Resources.Online} - user1",
                tray.TrayIcon.ToolTipText.Replace(Environment.NewLine, "\n"));
        }
    }
}
