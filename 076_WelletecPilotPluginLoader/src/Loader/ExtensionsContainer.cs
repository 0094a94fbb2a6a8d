/*
 * Keeps extension hosts keyed by Guid, gives each one the same injected services through its own
 * exports container, and answers lookups by merging the results of all hosts. Adding or removing a
 * host resolves each service type that host reports again and passes the merged list to the
 * notifier through reflection, so observers see the state after the change. RemoveAll removes each
 * host in turn and then drops the notifier, so later changes notify nobody.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public class ExtensionsContainer : IExtensionContainer, IExtensionProvider
    {
        private readonly Dictionary<Guid, ExtensionHost> _extensionHosts = new Dictionary<Guid, ExtensionHost>();
        private readonly IPluginProjectionsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITaskModifier _taskModifier;
        private readonly ITabServiceProviderCrossDomain _tabServiceProvider;
        private IExtensionObserverNotifier _notifier;
        private readonly ILicenseManager _pluginLicenseManager;
        private readonly IFileProvider _fileProvider;
        private readonly IPilotDialogService _pilotDialogService;

        public ExtensionsContainer(IPluginProjectionsRepository repository, IObjectModifier modifier, ITaskModifier taskModifier,
                                   ITabServiceProviderCrossDomain tabServiceProvider, ILicenseManager pluginLicenseManager,
                                   IFileProvider fileProvider, IPilotDialogService pilotDialogService, IExtensionObserverNotifier notifier)
        {
            _repository = repository;
            _modifier = modifier;
            _taskModifier = taskModifier;
            _tabServiceProvider = tabServiceProvider;
            _pluginLicenseManager = pluginLicenseManager;
            _fileProvider = fileProvider;
            _pilotDialogService = pilotDialogService;
            _notifier = notifier;
        }

        public void AddExtension(Guid id, string directory, string searchPattern)
        {
            // A duplicate id is ignored: the existing host stays and no notification is sent.
            if (_extensionHosts.ContainsKey(id))
                return;
            // Each host gets a fresh exports container holding the seven services given to the
            // constructor.
            var exportsContainer = new ClientHost.ExportsContainer();
            exportsContainer.Register(_repository);
            exportsContainer.Register(_modifier);
            exportsContainer.Register(_taskModifier);
            exportsContainer.Register(_tabServiceProvider);
            exportsContainer.Register(_pluginLicenseManager);
            exportsContainer.Register(_fileProvider);
            exportsContainer.Register(_pilotDialogService);
            _extensionHosts[id] = new ExtensionHost(directory, searchPattern, exportsContainer, id);
            // The host is stored before notifying, so the resolved lists already include its
            // instances.
            NotifyOfServices(_extensionHosts[id].GetServices());
        }

        private void NotifyOfServices(IEnumerable<Type> serviceTypes)
        {
            if (_notifier == null)
                return;
            foreach (var serviceType in serviceTypes)
            {
                // Resolve is invoked by reflection because the service type is only known at run
                // time; the result is a deferred sequence over all hosts.
                var resolveCall = typeof(ExtensionsContainer).GetMethod("Resolve").MakeGenericMethod(serviceType).Invoke(this, new object[0]);
                // Finds the single generic Notify<T>(IEnumerable<T>) on the interface and closes
                // it over the service type; Single throws unless exactly one method matches.
                var notifyMethod = typeof(IExtensionObserverNotifier).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Single(m => m.Name == "Notify"
                    && m.IsGenericMethodDefinition
                    && !m.IsStatic
                    && m.GetGenericArguments().Length == 1
                    && m.GetParameters().Length == 1
                    && m.ReturnType == typeof(void)
                    && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0]) }))
                    .MakeGenericMethod(serviceType);
                notifyMethod.Invoke(_notifier, new[] {resolveCall});
            }
        }

        public void RemoveExtension(Guid id)
        {
            ExtensionHost host;
            if (!_extensionHosts.TryGetValue(id, out host))
                return;

            // Service types are read before Dispose and removal, and the notification comes after
            // removal, so the lists observers receive no longer contain this host's instances.
            var services = host.GetServices();
            host.Dispose();
            _extensionHosts.Remove(id);
            NotifyOfServices(services);
        }

        public void RemoveAll()
        {
            // The keys are copied because RemoveExtension changes the dictionary while the loop
            // runs.
            foreach (var id in _extensionHosts.Keys.ToList())
            {
                RemoveExtension(id);
            }
            _notifier = null;
        }

        public IEnumerable<TService> Resolve<TService>()
        {
            // The query is deferred, so it uses whichever hosts are present when it is enumerated.
            return _extensionHosts.Values.SelectMany(extension => extension.Resolve<TService>());
        }

        public IEnumerable<Type> GetServices()
        {
            return _extensionHosts.Values.SelectMany(extension => extension.GetServices());
        }
    }
}
