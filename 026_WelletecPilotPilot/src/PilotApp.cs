/*
 * Pilot application subclass of ClientApp. It supplies the settings object, the main view model
 * (resolved from the Unity container so its dependencies are injected) and the main view. It also
 * gives a default auto-import folder under the user's Personal folder. After base startup, it
 * points the user-folder document tracker at the configured auto-import directory.
 */
using Welletec.Pilot.ClientCore;
using IApplicationSettings = Welletec.Pilot.Client.IApplicationSettings;
using IApplicationSettingsProvider = Welletec.Pilot.Client.IApplicationSettingsProvider;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using Unity;

namespace Welletec.Pilot.Pilot
{
    public abstract class PilotApp : Welletec.Pilot.Client.ClientApp
    {
        protected override IApplicationSettings InitApplicationSettings()
        {
            return new ApplicationSettings();
        }

        protected override Welletec.Pilot.Client.MainViewModelBase BuildMainViewModel()
        {
            return _container.Resolve<MainViewModel>();
        }

        protected override Welletec.Pilot.Client.IClientMainView BuildMainView()
        {
            return new MainView();
        }
        protected override string GetDefaultAutoimportDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Pilot (auto import)");

        }
        /// <summary>
        /// After the base settings are applied, an empty or null AutoimportDirectory is replaced
        /// with the default, so later readers get a path.
        /// </summary>
        protected override void SetApplicationSettings()
        {
            base.SetApplicationSettings();
            if (string.IsNullOrEmpty(Settings.AutoimportDirectory))
            {
                Settings.AutoimportDirectory = GetDefaultAutoimportDirectory();
            }
        }
        /// <summary>
        /// Base startup runs first, then the container is used to read the settings and resolve the
        /// tracker. If the directory is empty, WatchPath is left as the tracker had it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var autoimportPath = _container.Resolve<IApplicationSettingsProvider>().Settings.AutoimportDirectory;
            var userFolderDocumentTracker = _container.Resolve<Welletec.Pilot.Client.AutoImport.IUserFolderDocumentTracker>();
            if (!string.IsNullOrEmpty(autoimportPath))
            {
                userFolderDocumentTracker.WatchPath = autoimportPath;
            }
        }
    }
}
