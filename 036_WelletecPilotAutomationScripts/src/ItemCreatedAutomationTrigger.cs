/*
 * Trigger for item creation. It always uses OnItemCreated with IsCreation true and relies only on
 * the base source-type check.
 */
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class ItemCreatedAutomationTrigger : AutomationTriggerBase
    {
        public ItemCreatedAutomationTrigger(IAutomationEventContext context)
            : base(TriggerNames.OnItemCreated, context, true)
        {
        }
    }
}
