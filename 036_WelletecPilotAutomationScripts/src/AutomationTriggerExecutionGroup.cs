/*
 * Pairs the triggers found for one event or one change with the context they share, as built by
 * Analyze through GetExecutionGroup.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationTriggerExecutionGroup
    {
        public AutomationTriggerExecutionGroup(IEnumerable<AutomationTriggerBase> triggers, IAutomationEventContext context)
        {
            Triggers = triggers;
            Context = context;
        }

        public IEnumerable<AutomationTriggerBase> Triggers { get; }
        public IAutomationEventContext Context { get; }
    }
}
