/*
 * Members shared by definitions and activities: name, parameters, errors keyed by string, and
 * source type names.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationEntity
    {
        string Name { get; }
        Dictionary<string, object> Params { get; }
        Dictionary<string, string> Errors { get; }
        List<string> SourceTypes { get; }
    }
}
