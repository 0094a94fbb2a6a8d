/*
 * Extension methods that wrap either one trigger or a sequence of triggers, together with a
 * context, into an execution group; the single-trigger form builds a one-element array and
 * delegates to the sequence form.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationTriggerHelpers
    {

        public static AutomationTriggerExecutionGroup GetExecutionGroup(this AutomationTriggerBase trigger, IAutomationEventContext context)
        {
            return GetExecutionGroup(new [] { trigger }, context);
        }
        public static AutomationTriggerExecutionGroup GetExecutionGroup(this IEnumerable<AutomationTriggerBase> eventsBase, IAutomationEventContext context)
        {
            return new AutomationTriggerExecutionGroup(eventsBase, context);
        }

    }
}
