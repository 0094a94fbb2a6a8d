/*
 * Adds Init, which supplies the activity list, to the read-only registry.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IActivityRegistryService : IActivityRegistryReadonlyService
    {
        void Init(List<IAutomationActivity> activities);
    }
}
