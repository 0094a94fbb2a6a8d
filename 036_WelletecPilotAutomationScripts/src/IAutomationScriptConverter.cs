/*
 * Converts automation definitions and scripts to and from JSON using Newtonsoft.Json. Every method
 * defaults to indented formatting, and the deserialize methods accept a Formatting argument too.
 * Definitions can be read back one at a time or as an array.
 */
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationScriptConverter
    {
        string SerializeDefinitions(IAutomationDefinition[] definition, Formatting formatting = Formatting.Indented);
        string SerializeScripts(AutomationScript[] scripts, Formatting formatting = Formatting.Indented);
        AutomationDefinition DeserializeDefinition(string json, Formatting formatting = Formatting.Indented);
        AutomationDefinition[] DeserializeDefinitions(string json, Formatting formatting = Formatting.Indented);
        AutomationScript[] DeserializeScripts(string json, Formatting formatting = Formatting.Indented);
    }
}
