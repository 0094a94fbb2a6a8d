/*
 * Trigger for an item moved to the recycle bin. It is named OnMovedToRecycleBin and keeps the base
 * source-type check unchanged.
 */
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class MovedToRecycleBinTrigger : AutomationTriggerBase
    {
        public MovedToRecycleBinTrigger(IAutomationEventContext context, bool isCreation)
            : base(TriggerNames.OnMovedToRecycleBin, context, isCreation)
        {
        }
    }
}
