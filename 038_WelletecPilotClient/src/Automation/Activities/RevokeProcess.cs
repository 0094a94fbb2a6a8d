/*
 * Automation activity that finds the change whose new object is the event source and hands it to
 * NextTaskAutoRevokeProcessor. The processor is built from the metadata type cache, the backend,
 * the modifier and the service provider. If no change matches, a faulted task carrying
 * AutomationCanceledException is returned instead of throwing.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Threading.Tasks;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Client.Automation.Activities
{
    public class RevokeProcess : AutomationActivity
    {
        public override Task RunAsync(IModifierBase modifier, IModifierBackend backend,
            IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var change = context.Changes.FirstOrDefault(x => x.New.Id == context.Source.Id);
            if (change == null)
                return Task.FromException(new AutomationCanceledException());
            var processRevoker = new NextTaskAutoRevokeProcessor(
                DataModifier.TypesCache.GetTypeCache(backend.GetMetadata()), backend, modifier, automationServiceProvider);
            return processRevoker.ProcessAsync(change, false);
        }
    }
}
