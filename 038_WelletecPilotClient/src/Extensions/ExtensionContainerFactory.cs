/*
 * Builds an extension container for plugins by wrapping the current repository, file storage and
 * remote license from the client context. These are wrapped together with the tab service, dialog
 * service and observer notifier supplied at construction.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.Loader;

namespace Welletec.Pilot.Client.Extensions
{
    class ExtensionContainerFactory : IExtensionContainerFactory
    {
        private readonly IContextWrapper _context;
        private readonly ITabsService _tabsService;
        private readonly IPilotDialogService _clientDialogService;
        private readonly IExtensionObserverNotifier _notifier;

        public ExtensionContainerFactory(IContextWrapper context, ITabsService tabsService, IPilotDialogService clientDialogService, IExtensionObserverNotifier notifier)
        {
            _context = context;
            _tabsService = tabsService;
            _clientDialogService = clientDialogService;
            _notifier = notifier;
        }

        /// <summary>
        /// The context is queried on every call, so each container wraps the repository, storage
        /// and license current at that moment. It also gets its own object and task modifiers from
        /// repository.NewModifier and NewTaskModifier.
        /// </summary>
        public IExtensionContainer Create()
        {
            var fileStorage = _context.GetFileStorage();
            var repository = _context.GetRepository();
            var remoteLicense = _context.GetRemoteLicense();

            return new ExtensionsContainer(
                new PluginObjectsRepository(repository),
                new PluginObjectModifier(repository.NewModifier(), fileStorage),
                new PluginTaskModifier(repository.NewTaskModifier()),
                new HostTabServiceProvider(_tabsService),
                new PluginLicenseManager(remoteLicense),
                new PluginFileProvider(fileStorage),
                new DialogServiceHost(_clientDialogService), _notifier);
        }
    }
}
