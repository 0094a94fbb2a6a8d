/*
 * Resolves all instances of a service type and lists the available service types.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public interface IExtensionProvider
    {
        IEnumerable<TService> Resolve<TService>();
        IEnumerable<Type> GetServices();
    }
}
