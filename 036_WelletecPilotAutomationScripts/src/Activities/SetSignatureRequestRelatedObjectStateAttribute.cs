/*
 * Replaces the context's target list with the objects named by unsigned signature requests on the
 * source object's current file snapshot, and passes them to the inherited SetStateAsync together
 * with the source object. Requests that already have any sign, or whose ObjectId is Guid.Empty,
 * are skipped, and ids the backend resolves to null are dropped.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    internal class SetSignatureRequestRelatedObjectStateAttribute : SetStateAttributeValue
    {
        public async override Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var sourceObject = context.Source;

            // Duplicates are kept: an object named by requests on two files is loaded and
            // processed twice.
            var ids = sourceObject.ActualFileSnapshot.Files
                .SelectMany(x => x.SignatureRequests
                    .Where(sign => !sign.Signs.Any() && sign.ObjectId != System.Guid.Empty)
                    .Select(unsigned => unsigned.ObjectId));

            var objectsToExecute = new List<INObject>();
            foreach (var id in ids)
            {
                var obj = await backend.GetObjectAsync(id);
                if (obj != null)
                    objectsToExecute.Add(obj);
            }

            await SetStateAsync(modifier, backend, context, triggerType, objectsToExecute, sourceObject);
        }
    }
}
