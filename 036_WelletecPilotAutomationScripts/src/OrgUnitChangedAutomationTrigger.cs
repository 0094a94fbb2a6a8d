/*
 * Trigger for an org-unit attribute change that also carries the old and new org-unit kinds. It
 * runs the attribute and change-kind checks first, then requires both kinds to equal the
 * definition's OldOrgUnitKind and NewOrgUnitKind exactly.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class OrgUnitChangedAutomationTrigger : AttributeChangedAutomationTrigger
    {
        public OrgUnitChangedAutomationTrigger(string triggerName, IAutomationEventContext context, string attributeName, OrgUnitKind? oldKind, OrgUnitKind newKind, bool isCreation) 
            : base(triggerName, context, attributeName, isCreation)
        {
            OldKind = oldKind;
            NewKind = newKind;
        }

        public OrgUnitKind? OldKind { get; }
        public OrgUnitKind NewKind { get; }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            if (!base.CheckCompliance(definition, metadata, logger))
                return false;

            var triggerOldKind = definition.OldOrgUnitKind;
            var triggerNewKind = definition.NewOrgUnitKind;

            // This is nullable equality, so a missing old kind matches only a definition with no
            // OldOrgUnitKind. A definition with null for either kind does not act as a wildcard.
            if (OldKind != triggerOldKind || NewKind != triggerNewKind)
            {
                // Both lines are logged whenever either kind differs, so one of them may show
                // matching values.
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("OldOrgUnitKind", triggerOldKind, OldKind));
                logger.Info(() => AutomationLoggerMessages.NotMetCondition("NewOrgUnitKind", triggerNewKind, NewKind));
                return false;
            }

            return true;
        }
    }
}
