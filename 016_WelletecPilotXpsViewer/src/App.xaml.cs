using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The viewer's application: restores its settings, then shows the main view with its view
    /// model over the viewer's dialog service. It is the updatable application and the settings
    /// provider the view model is given.
    /// </summary>
    public partial class App : Application, IUpdatableApp, IApplicationSettingsProvider, IUserNameProvider
    {
        public ApplicationSettings Settings { get; private set; }

        public string UserName => Environment.UserName;

        public void SaveSettings()
        {
            SettingsSerializer.Current.Save(Settings);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            LayoutSerializer.SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(this),
                new CommonKnownTypeProvider(), ProductConsts.PRODUCT_NAME));
            Settings = new ApplicationSettings();
            SettingsSerializer.Current.Restore(Settings);

            var dialogService = new DialogService(new ContextDispatcher(Dispatcher), this);
            var mainView = new MainView();
            mainView.DataContext = new MainViewModel(dialogService, this, this);
            MainWindow = mainView;
            mainView.Show();
        }

        /// <summary>
        /// The update package's name starts with it, as the other programs' ("Pilot-ICE_").
        /// </summary>
        public string GetTag()
        {
            return ProductConsts.PRODUCT_NAME + "_";
        }

        public string GetApplicationPath()
        {
            return Assembly.GetEntryAssembly().Location;
        }

        public string GetPlatform()
        {
            return Environment.Is64BitProcess ? "x64" : "x86";
        }

        public string GetProductName()
        {
            return ProductConsts.PRODUCT_NAME;
        }

        public string GetLocalUpdatePath()
        {
            return SpecialDirectoryProvider.GetLocalUpdateDirectory(
                Path.Combine(SpecialDirectoryProvider.LocalApplicationData, ProductConsts.PRODUCT_NAME));
        }
    }
}
