/*
 * Registers services by type parameter and returns the services available for a requested type.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.PluginObjects
{
    public interface IPluginExtensionsServiceProvider
    {
        IEnumerable<TService> GetServices<TService>();
        void RegisterService<TService>(TService service);
    }
}
