/*
 * Keeps at most one service object per exact type in memory, returns it as a one-element sequence,
 * and raises Changed after each registration.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DummyExtensionService : IExtensionsService
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly bool _returnEmptyIfNotRegistered;

        public DummyExtensionService(bool returnEmptyIfNotRegistered = false)
        {
            _returnEmptyIfNotRegistered = returnEmptyIfNotRegistered;
        }

        public void RegisterService<T>(T service)
        {
            // Keyed by the type argument T, so registering the same T again replaces the earlier
            // object, and a lookup by base type misses.
            _services[typeof(T)] = service;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<T> GetService<T>()
        {
            if (_services.TryGetValue(typeof(T), out var obj))
                return new[] { (T)obj };

            if (_returnEmptyIfNotRegistered)
                return Array.Empty<T>();

            // Reached only when the constructor flag is false.
            throw new InvalidOperationException($"{typeof(T)} not registered");
        }

        public IEnumerable<T> GetAvailableInheritedTypes<T>()
        {
            return new List<T>();
        }

        public event EventHandler Changed;
    }
}
