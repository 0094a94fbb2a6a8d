/*
 * Configures the 3D-Storage client by handing the ClientApp base its dependency container,
 * settings object, main view model, main window and product strings. The container is built by the
 * shared bootstrapper with the storage license code and also binds IFeatureService to
 * ThreeDStorageFeatureService.
 */
using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Pilot;
using Unity;

namespace Welletec.Pilot.ThreeDStorage
{
    public partial class App : ClientApp
    {
        protected override IUnityContainer BuildContainer()
        {
            // Any component resolved from this container that asks for IFeatureService receives
            // ThreeDStorageFeatureService.
            return PilotECM.ContainerBootstrapper.BuildContainer(this, LicenseCoreShared.LicenseCodes.PILOT_STORAGE, null,
                container => container.RegisterType<IFeatureService, ThreeDStorageFeatureService>());
        }

        protected override IApplicationSettings InitApplicationSettings()
        {
            return new ApplicationSettings();
        }

        protected override MainViewModelBase BuildMainViewModel()
        {
            // Resolving through the container lets it inject MainViewModel's dependencies.
            return _container.Resolve<MainViewModel>();
        }

        protected override IClientMainView BuildMainView()
        {
            return new MainView();
        }

        public override string GetProductName()
        {
            return "3D-Storage";
        }

        public override string GetTag()
        {
            // The tag is the product name followed by an underscore.
            return "3D-Storage_";
        }

        public override string ProductName
        {
            // Delegates so ProductName and GetProductName always agree.
            get { return GetProductName(); }
        }

        public override string DriveLabel
        {
            get { return "3D-Storage"; }
        }
    }
}
