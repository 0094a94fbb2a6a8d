using Welletec.Pilot.DataModifier;

using System.Linq;

using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// Automation activity that clears the value of a specific attribute on related objects.
    /// </summary>
    public class ClearAttributeValue : AutomationActivity
    {
        /// <summary>
        /// The attribute name is cached after the first read; a null setting is read again on each
        /// access.
        /// </summary>
        private string? _attributeName;

        /// <summary>
        /// Gets the name of the attribute whose value should be cleared.
        /// </summary>
        public string AttributeName => _attributeName ??= this.GetValue<string>(AutomationParams.AttributeName);

        /// <summary>
        /// Executes the activity by removing the specified attribute from the targeted objects.
        /// </summary>
        /// <param name="modifier">The modifier base used to apply changes.</param>
        /// <param name="backend">The modifier backend to access the data model.</param>
        /// <param name="context">The automation event context with relevant event information.</param>
        /// <param name="automationServiceProvider">The automation service provider.</param>
        /// <param name="triggerType">The type of trigger that initiated the automation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            foreach (var obj in objectsToExecute)
            {
                // Removes the attribute itself rather than writing an empty value.
                modifier.EditObject(obj).RemoveAttribute(AttributeName);
            }
        }
    }
}
