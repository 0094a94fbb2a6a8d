/*
 * Writes a date-time value into a configured attribute of every target object. The value defaults
 * to the event date. If an offset attribute is configured and present on the object, its string is
 * parsed as a deadline split. When parsing succeeds, the value becomes a deadline computed from
 * now instead. The automation is cancelled when no target attribute name is configured.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetDateTimeAttributeValue : AutomationActivity
    {
        private string _offsetAttributeName;
        private string _attributeName;

        private string OffsetAttributeName => _offsetAttributeName ?? (_offsetAttributeName = this.GetValue<string>(AutomationParams.OffsetAttributeName));
        private string AttributeName => _attributeName ?? (_attributeName = this.GetValue<string>(AutomationParams.AttributeName));

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            if (string.IsNullOrEmpty(AttributeName))
            {
                throw new AutomationCanceledException();
            }

            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);

            foreach (var obj in objectsToExecute)
            {
                // Reset for each object, so one object's offset never carries over to the next.
                var datetimeValue = context.EventDate;

                if (!string.IsNullOrEmpty(OffsetAttributeName))
                {
                    if (obj.Attributes.TryGetValue(OffsetAttributeName, out var attribute))
                    {
                        var offset = attribute.StrValue;
                        var deadlineSplit = DeadlineSplit.Parse(offset);
                        // An unparseable or empty offset leaves the event date in place.
                        if (deadlineSplit != null)
                            datetimeValue = DeadlineSplitCalculator.GetNewDeadlineFromNow(deadlineSplit);
                    }
                }
                modifier.EditObject(obj).SetAttribute(AttributeName, datetimeValue);
            }
        }
    }
}
