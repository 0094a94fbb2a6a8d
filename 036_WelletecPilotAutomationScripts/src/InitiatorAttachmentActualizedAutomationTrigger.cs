/*
 * Trigger for an initiator attachment being actualized. It carries the target object's id.
 * IsCreation is always false, and only the base source-type check applies.
 */
using System;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class InitiatorAttachmentActualizedAutomationTrigger: AutomationTriggerBase
    {
        public InitiatorAttachmentActualizedAutomationTrigger(Guid targetId, string triggerName, IAutomationEventContext context) : base(triggerName, context, false)
        {
            TargetId = targetId;
        }

        public Guid TargetId { get; }
    }
}
