/*
 * Trigger for a changed attribute. It adds two checks after the base source-type check. The change
 * kind (create or modify) must be allowed by the definition, and the changed attribute must be one
 * of the definition's attribute names. Rejections for the wrong change kind are silent. A
 * rejection for the attribute name is logged.
 */
using System.Linq;
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class AttributeChangedAutomationTrigger : AutomationTriggerBase
    {
        public AttributeChangedAutomationTrigger(string triggerName, IAutomationEventContext context, string attributeName, bool isCreation) 
            : base(triggerName,context,isCreation)
        {
            AttributeName = attributeName;
        }

        public string AttributeName { get; }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            if (!base.CheckCompliance(definition, metadata, logger))
                return false;

            // A definition with no ItemChangeKind accepts both kinds. Example: a definition set to
            // Create only, with IsCreation false, gives false for both flags, so the event is
            // rejected without a log entry.
            var changeKind = definition.ItemChangeKind ?? (ItemChangeKind.Modify | ItemChangeKind.Create);
            var triggerCreation = changeKind.HasFlag(ItemChangeKind.Create) && IsCreation;
            var triggerModify = changeKind.HasFlag(ItemChangeKind.Modify) && !IsCreation;
            if (!triggerCreation && !triggerModify)
                return false;

            var attributeNames = definition.AttributeNames;
            // An empty AttributeNames list means any attribute passes.
            if (!attributeNames.Any())
                return true;

            if (!attributeNames.Contains(AttributeName))
            {
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("attributeNames", attributeNames, AttributeName));
                return false;
            }

            return true;
        }
    }
}
