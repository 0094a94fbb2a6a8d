/*
 * Contract for one step of an automation. It exposes argument templates, an optional target,
 * relation type and relation change-kind filter. RunAsync applies the step's changes through the
 * modifier, using the backend, the event context, a service provider and the trigger type.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationActivity: IAutomationEntity
    {
        Dictionary<string, ArgumentTemplate> Templates { get; }
        TargetType? Target { get; }
        RelationType? RelationType { get; }
        RelationFilterByChangeKind? RelationFilterByChangeKind { get; }

        Task RunAsync(IModifierBase modifier, 
            IModifierBackend backend, 
            IAutomationEventContext context,
            IAutomationServiceProvider automationServiceProvider,
            TriggerType triggerType);
    }
}
