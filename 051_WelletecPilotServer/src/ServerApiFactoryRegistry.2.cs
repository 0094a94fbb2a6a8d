/*
 * Collects extension API factories and also acts as a single factory whose TryCreate asks each
 * registered factory and returns the first success, or null and false.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using System.Collections.Concurrent;

namespace Welletec.Pilot.Server
{
    public class ServerApiFactoryRegistry : IServerApiFactoryRegistry, IServerApiFactory
    {
        private readonly ConcurrentBag<IServerApiFactory> _factories = new ConcurrentBag<IServerApiFactory>();

        public bool TryCreate(string interfaceName, IServerApiServiceContainer container, out object api)
        {
            // ConcurrentBag has no defined order, so if several factories accept a name, which one
            // wins is unspecified.
            foreach (var factory in _factories)
            {
                if (factory.TryCreate(interfaceName, container, out api))
                    return true;
            }
            api = null;
            return false;
        }

        public void Register(IServerApiFactory factory)
        {
            _factories.Add(factory);
        }
    }
}
