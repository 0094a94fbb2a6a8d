/*
 * Registers a service under an extension id and returns the services of a requested type.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface IExtensionsServiceProvider
    {
        IEnumerable<TService> GetExtensionsServices<TService>();
        void RegisterExtensionService<TService>(TService service, Guid extensionId);
    }
}
