/*
 * Builds the Unity container for the converter. It registers the wrapped plugin app provider as
 * the single IAppProvider instance and the window owner service as a singleton. MainViewModel and
 * MainWindow are registered as types that Unity creates anew on each resolve.
 */
using Welletec.AppPlugin;
using Unity;

namespace Welletec.Pilot.Converter
{
    static class ContainerBootstrapper
    {
        public static IUnityContainer BuildContainer(IPluginAppProvider pluginAppProvider)
        {
            var container = new UnityContainer();
            var appProvider = new AppProviderWrapper(pluginAppProvider);
            container.RegisterInstance<IAppProvider>(appProvider);
            container.RegisterSingleton<IMainWindowOwnerService, MainWindowOwnerService>();
            container.RegisterType<MainViewModel>();
            container.RegisterType<MainWindow>();

            return container;
        }
    }
}
