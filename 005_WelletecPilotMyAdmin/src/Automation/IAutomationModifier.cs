/*
 * Contract for working with automation scripts by name. Modify and Create both return an
 * IAutomationScriptModifier. Create also hands back the new AutomationScript through an out
 * parameter. Delete takes only a name, and GetCurrentScripts enumerates the scripts.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public interface IAutomationModifier
    {
        IAutomationScriptModifier Modify(string name);

        IAutomationScriptModifier Create(string name, out AutomationScript script);

        void Delete(string name);

        IEnumerable<AutomationScript> GetCurrentScripts();
    }
}
