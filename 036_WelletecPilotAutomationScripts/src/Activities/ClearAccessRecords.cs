using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// An automation activity is to remove access records (all or only inheritable ones) from the context object (source, attachment, target, child).
    /// </summary>
    class ClearAccessRecords : AutomationActivity
    {
        /// <summary>
        /// Whether only inheritable access records are removed
        /// </summary>
        public bool InheritableOnly => this.GetValue<bool>(AutomationParams.InheritableOnly);

        /// <summary>
        /// Asynchronously executes the automation activity to remove access records from context objects.
        /// </summary>
        /// <param name="modifier">The modifier base used to apply changes on an instance of the IModifer interface.</param>
        /// <param name="backend">The modifier backend used for data operations.</param>
        /// <param name="context">The automation event context.</param>
        /// <param name="automationServiceProvider">Service provider for automation services.</param>
        /// <param name="triggerType">The type of trigger that initiated the automation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            foreach (var obj in objectsToExecute)
            {
                // With InheritableOnly false every record matches and all are removed; with true
                // only inheritable records go.
                modifier.EditObject(obj).RemoveAccessRecords(x => !InheritableOnly || x.Access.IsInheritable);
            }
        }
    }
}
