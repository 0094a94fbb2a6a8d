/*
 * Trigger for a change in relations of a given relation type. After the base source-type check, it
 * only filters on whether the event is a creation or a modification. It reads the change kind from
 * the raw ItemChangeKind parameter.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class RelationsChangedAutomationTrigger : AutomationTriggerBase
    {
        public RelationsChangedAutomationTrigger(string triggerName, IAutomationEventContext context, RelationType relationType, bool isCreation) : base(triggerName, context, isCreation)
        {
            RelationType = relationType;
        }

        public RelationType RelationType { get; }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            if (!base.CheckCompliance(definition, metadata, logger))
                return false;

            // A missing or null parameter falls back to Modify|Create, which accepts both creation
            // and modification events.
            var changeKind = definition.GetValue<ItemChangeKind?>(AutomationParams.ItemChangeKind) ?? (ItemChangeKind.Modify | ItemChangeKind.Create);

            var triggerCreation = changeKind.HasFlag(ItemChangeKind.Create) && IsCreation;
            var triggerModify = changeKind.HasFlag(ItemChangeKind.Modify) && !IsCreation;
            // Rejection here is silent. No NotMetCondition message is logged.
            if (!triggerCreation && !triggerModify)
                return false;

            return true;
        }
    }
}
