using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginObjects;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// One extension's view of the services extensions register: it finds those of every
    /// extension and registers its own under its extension id.
    /// </summary>
    public class PluginExtensionsServiceProvider : IPluginExtensionsServiceProvider
    {
        private readonly IExtensionsServiceProvider _extensionsServiceProvider;
        private readonly Guid _extensionId;

        public PluginExtensionsServiceProvider(IExtensionsServiceProvider extensionsServiceProvider, Guid extensionId)
        {
            _extensionsServiceProvider = extensionsServiceProvider;
            _extensionId = extensionId;
        }

        public IEnumerable<TService> GetServices<TService>()
        {
            return _extensionsServiceProvider.GetExtensionsServices<TService>();
        }

        public void RegisterService<TService>(TService service)
        {
            _extensionsServiceProvider.RegisterExtensionService(service, _extensionId);
        }
    }
}
