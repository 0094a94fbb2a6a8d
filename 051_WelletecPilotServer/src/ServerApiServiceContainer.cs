/*
 * Stores one service per exact type key. RegisterService replaces any earlier entry for typeof(T),
 * and GetService throws when that exact type was never registered, so registering under a concrete
 * type does not serve interface requests.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    public class ServerApiServiceContainer : IServerApiServiceContainer
    {
        private readonly ConcurrentDictionary<Type, object> _services = new();

        public T GetService<T>()
        {
            if (!_services.TryGetValue(typeof(T), out var service))
                throw new InvalidOperationException($"Service {typeof(T).Name} is not registered in ServerApiServiceContainer");

            return (T)service;
        }

        public void RegisterService<T>(T service)
        {
            _services[typeof(T)] = service;
        }
    }
}
