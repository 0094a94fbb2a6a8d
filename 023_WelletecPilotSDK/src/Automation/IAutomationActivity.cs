using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;

namespace Welletec.Pilot.SDK.Automation
{
    /// <summary>
    /// A client-side automation step exported by a plug-in; it runs through the SDK's object
    /// modifier, unlike the server's activities.
    /// </summary>
    public interface IAutomationActivity
    {
        string Name { get; }
        Dictionary<string, object> Params { get; }
        Dictionary<string, string> Errors { get; }
        List<string> SourceTypes { get; }
        TargetType? Target { get; }
        ObjectRelationType? RelationType { get; }
        RelationFilterByChangeKind? RelationFilterByChangeKind { get; }

        Task RunAsync(IObjectModifier modifier, IAutomationBackend backend, IAutomationEventContext context, TriggerType triggerType);
    }
}
