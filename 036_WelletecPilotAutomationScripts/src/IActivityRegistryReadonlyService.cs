/*
 * Read-only lookup of registered activities of a requested type.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IActivityRegistryReadonlyService
    {
        IReadOnlyList<T> GetActivitiesOfType<T>();
    }
}
