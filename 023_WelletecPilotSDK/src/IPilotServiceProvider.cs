/*
 * Registers service instances by type. A lookup returns the services of a type as a sequence, not
 * as a single instance.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IPilotServiceProvider
    {
        IEnumerable<TService> GetServices<TService>();
        void Register<TService>(TService service);
    }
}
