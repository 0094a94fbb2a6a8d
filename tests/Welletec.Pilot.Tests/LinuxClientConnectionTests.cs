using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.ReactiveUI;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.ThreeDStorageLinux;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Welletec.Pilot.Tests.LinuxClientTestApp))]

namespace Welletec.Pilot.Tests
{
    // The Linux client's App on Avalonia's headless platform, its settings in a folder of its own.
    public static class LinuxClientTestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            Environment.SetEnvironmentVariable("PILOT_LINUX_SETTINGS", Path.Combine(Path.GetTempPath(), "pilot-linux-" + Guid.NewGuid().ToString("N")));
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
        }
    }

    /// <summary>
    /// The Linux client's connection dialog (006): what the person types is checked and, on OK,
    /// stored in the client's settings file, the password protected for the current user.
    /// </summary>
    public class LinuxClientConnectionTests
    {
        [AvaloniaFact]
        public void The_connection_dialog_stores_valid_settings_and_refuses_an_address_without_database()
        {
            var view = ((App)Application.Current).CreateConnectionDialog();
            var viewModel = (ConnectionDialogViewModel)view.DataContext;
            view.Show();

            viewModel.Server = "http://127.0.0.1:5545";
            viewModel.Login = "user1";
            view.FindControl<TextBox>("password").Text = "secret";
            viewModel.ValidateSettings();
            Assert.False(viewModel.SettingsIsValid);

            viewModel.Server = "http://127.0.0.1:5545/pilot";
            viewModel.ValidateSettings();
            Assert.True(viewModel.SettingsIsValid);
            viewModel.SubmitCommand.Execute(view);

            var stored = LinuxApplicationSettings.Load(App.SettingsFile).ConnectionSettings;
            Assert.Equal("user1", stored.UserName);
            Assert.StartsWith("http://127.0.0.1:5545/pilot", stored.Server);
            Assert.Equal("secret", stored.Password.ConvertToUnsecureString());
        }
    }
}
