/*
 * Sets up the Pilot-ICE client on top of ClientApp by supplying its container, settings, main view
 * model, main view and product strings through the overrides the base class calls.
 */
using Welletec.Pilot.Client;
using Welletec.Pilot.Theme.Tools;
using Unity;

namespace Welletec.Pilot.PilotICE
{
    /// <summary>
    /// Pilot-ICE (Welletec.Pilot.PilotICE.exe): the client with PilotICE's own settings, main view
    /// and main view model, built from the container of ContainerBootstrapper.
    /// </summary>
    public partial class App : ClientApp
    {
        public App()
        {
            OnAccessKeyPressedHandler.Enable();
        }

        protected override IUnityContainer BuildContainer()
        {
            // The container comes from the shared PilotECM bootstrapper, which is told the
            // Pilot-ICE licence code and given a fresh ZipManager.
            return PilotECM.ContainerBootstrapper.BuildContainer(this, LicenseCoreShared.LicenseCodes.PILOT_ICE, new ZipManager());
        }

        protected override IApplicationSettings InitApplicationSettings()
        {
            return new ApplicationSettings();
        }

        protected override MainViewModelBase BuildMainViewModel()
        {
            // Resolved from the base class's _container rather than created directly, so the
            // container supplies its dependencies.
            return _container.Resolve<MainViewModel>();
        }

        protected override IClientMainView BuildMainView()
        {
            return new MainView();
        }

        public override string GetTag()
        {
            return "Pilot-ICE_";
        }

        public override string GetProductName()
        {
            return "Pilot-ICE";
        }

        public override string ProductName => GetProductName();

        public override string DriveLabel => "Pilot-ICE Storage";
    }
}
