/*
 * Holds one service object per exact type key; GetService throws InvalidOperationException when T
 * was never registered.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using System;
using System.Collections.Concurrent;

namespace Welletec.Pilot.Server
{
    public class ServerApiServiceContainer : IServerApiServiceContainer
    {
        private readonly ConcurrentDictionary<Type, object> _services =
            new ConcurrentDictionary<Type, object>();

        public T GetService<T>()
        {
            if (!_services.TryGetValue(typeof(T), out var service))
                throw new InvalidOperationException(
                    $"Service {typeof(T).Name} is not registered in ServerApiServiceContainer");

            return (T)service;
        }

        public void RegisterService<T>(T service)
        {
            // Keyed by the static type T, and a later registration replaces an earlier one; a
            // service registered as its concrete class is not found when requested by an
            // interface.
            _services[typeof(T)] = service;
        }
    }
}
