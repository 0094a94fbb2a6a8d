/*
 * Acts as a single factory over registered factories. TryCreate asks each in turn and returns the
 * first API produced, or false with null. ConcurrentBag enumeration order is unspecified, so which
 * factory wins when several match is not fixed.
 */
using System.Collections.Concurrent;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    public class ServerApiFactoryRegistry : IServerApiFactoryRegistry, IServerApiFactory
    {
        private readonly ConcurrentBag<IServerApiFactory> _factories = new();

        public bool TryCreate(string interfaceName, IServerApiServiceContainer container, out object api)
        {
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
