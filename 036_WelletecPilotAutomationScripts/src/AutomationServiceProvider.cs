/*
 * Keeps thread-safe registries of service instances, either global per type or scoped to a
 * changeset Guid, keyed by the generic type argument used at registration. Changeset lookups fall
 * back to the global entry, and ClearService drops only the scoped entry.
 */
using System;
using System.Collections.Concurrent;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationServiceProvider : IAutomationServiceProvider
    {
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();
        private readonly ConcurrentDictionary<(Type, Guid), object> _servicesByChangeset = new ConcurrentDictionary<(Type, Guid), object>();

        public T GetService<T>() where T : class
        {
            // Lookup is by the exact type argument: an instance registered through
            // RegisterService<Impl> is not found by GetService<IService>.
            var key = typeof(T);

            if (!_services.TryGetValue(key, out var service))
            {
                throw new InvalidOperationException($"Service {key.Name} is not registered in AutomationServiceProvider");
            }

            return (T)service;
        }

        public T GetService<T>(Guid changesetId) where T : class
        {
            var key = (typeof(T), changesetId);

            // A scoped entry shadows the global one for that changeset only; other changesets
            // still resolve to the global instance.
            if (_servicesByChangeset.TryGetValue(key, out var service))
            {
                return (T)service;
            }

            if (_services.TryGetValue(typeof(T), out var generalService))
            {
                return (T)generalService;
            }

            throw new InvalidOperationException($"Service {typeof(T).Name} is not registered for changeset {changesetId}.");
        }

        public void RegisterService<T>(T service, Guid changesetId)
        {
            // Indexer assignment overwrites any earlier registration for the same type and
            // changeset instead of throwing.
            _servicesByChangeset[(typeof(T), changesetId)] = service;
        }

        public void RegisterService<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        public void ClearService<T>(Guid changesetId)
        {
            // Removing an absent entry does nothing, and the global registration of T stays in
            // place.
            _servicesByChangeset.TryRemove((typeof(T), changesetId), out _);
        }
    }
}
