/*
 * Turns an automation event into execution groups, given the backend, definitions grouped under
 * string keys, and an identity Guid.
 */
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationEventAnalyzer
    {
        IReadOnlyList<AutomationTriggerExecutionGroup> Analyze(AutomationEventArgs args,
            IModifierBackend backend,
            IReadOnlyDictionary<string, IReadOnlyList<AutomationDefinition>> definitions,
            Guid identity);
    }
}
