/*
 * Trigger for a state attribute moving from one named state to another. It inherits the attribute
 * and change-kind checks. It then requires the target state to be in StatesTo and, when StatesFrom
 * is not empty, the source state to be in StatesFrom.
 */
using System.Linq;
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class StateChangedAutomationTrigger : AttributeChangedAutomationTrigger
    {
        public StateChangedAutomationTrigger(string triggerName, IAutomationEventContext context, string attributeName,string fromStateName, string toStateName, bool isCreation) 
            : base(triggerName,context, attributeName, isCreation)
        {
            ToStateName = toStateName;
            FromStateName = fromStateName;
        }

        public string ToStateName { get; }
        public string FromStateName { get; }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            if (!base.CheckCompliance(definition, metadata, logger))
                return false;

            var statesFrom = definition.StatesFrom;
            var statesTo = definition.StatesTo;

            // An empty StatesFrom accepts any source state, but an empty StatesTo rejects
            // everything. Example: From=[], To=[Done], transition Draft to Done passes. To=[Done],
            // transition to Draft fails.
            if (((statesFrom.Any() && !statesFrom.Contains(FromStateName)) || !statesTo.Contains(ToStateName)))
            {
                // Both messages are written on any failure, even when only one list caused it.
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("statesFrom", statesFrom, FromStateName));
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("statesTo", statesTo, ToStateName));
                return false;
            }

            return true;
        }
    }
}
