/*
 * A service registry exported through MEF. It exposes the injected security service and its own
 * settings serializer, and it keeps other services in a concurrent dictionary keyed by type.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.BimViewer.Data.Services
{
    [Export(typeof(IBimServices))]
    public class BimServices : IBimServices
    {
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        [ImportingConstructor]
        public BimServices(ISecurityService securityService)
        {
            SecurityService = securityService;
            SettingsSerializer = new SettingsSerializer();
        }

        public ISecurityService SecurityService { get; }
        public ISettingsSerializer SettingsSerializer { get; }

        public void RegisterService<T>(T service)
        {
            // The key is the generic argument, not the runtime type, and a later registration for
            // the same T replaces the earlier one.
            _services[typeof(T)] = service;
        }

        public T GetService<T>() where T : class
        {
            // A missing registration throws InvalidOperationException instead of returning null.
            if (!_services.TryGetValue(typeof(T), out var result))
                throw new InvalidOperationException($"Service {typeof(T).Name} is not registered in {nameof(BimServices)}");
            return (T)result;
        }
    }
}
