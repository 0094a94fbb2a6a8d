/*
 * Trigger for a change of an object's state. It carries the optional old state and the new state.
 * After the base source-type check, it requires the old state to match the definition's
 * ObjectStatesFrom list and the new state to be in ObjectStatesTo. Each failed condition is logged
 * before returning false.
 */
using System.Linq;
using Welletec.Pilot.Automation;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class ObjectStateChangedAutomationTrigger : AutomationTriggerBase
    {
        public ObjectStateChangedAutomationTrigger(IAutomationEventContext context, ObjectState? oldState, ObjectState newState, bool isCreation)
            : base(TriggerNames.OnObjectStateChanged, context, isCreation)
        {
            NewState = newState;
            OldState = oldState;
        }

        public ObjectState? OldState { get; }
        public ObjectState NewState { get; }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            if (!base.CheckCompliance(definition, metadata, logger))
                return false;

            // When an old state is known, it must be listed in ObjectStatesFrom. An empty From
            // list therefore rejects every event that has an old state.
            if (OldState != null)
            {
                if (!definition.ObjectStatesFrom.Contains(OldState.Value))
                {
                    logger.Info(() => AutomationLoggerMessages.NotMetCondition("OldState", definition.ObjectStatesFrom, OldState));
                    return false;
                }
            }
            else
            {
                // With no old state, only a definition whose From list is empty passes.
                if (definition.ObjectStatesFrom.Any())
                {
                    logger.Info(() => AutomationLoggerMessages.NotMetCondition("OldState", definition.ObjectStatesFrom, "null"));
                    return false;
                }
            }

            // The new state must always be listed, so an empty ObjectStatesTo rejects every event.
            // Example: To=[A], new state B is rejected. To=[A], new state A passes.
            if (!definition.ObjectStatesTo.Contains(NewState))
            {
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("NewState", definition.ObjectStatesTo, NewState));
                return false;
            }

            return true;
        }
    }
}
