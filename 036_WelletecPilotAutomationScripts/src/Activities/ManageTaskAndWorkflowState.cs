/*
 * Runs the task and workflow follow-up processors for the object that raised the event. It finds
 * the change whose new state has the source id and builds a type cache from the backend metadata.
 * Auto-start always runs. Auto-complete, auto-revoke and restart run only when the trigger
 * includes the Server flag, in that order, each after the previous one finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using PositionId = System.Int32;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    internal class ManageTaskAndWorkflowState : AutomationActivity
    {
        public Dictionary<string, List<string>> CompletionStateConfig
        {
            get { return this.GetSetOf<string>(AutomationParams.CompletionStateConfig); }
        }

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            // Cancels when the event's change list holds no entry for the source object.
            var change = context.Changes.FirstOrDefault(x => x.New.Id == context.Source.Id);
            if (change == null)
                throw new AutomationCanceledException();

            var cache = TypesCache.GetTypeCache(backend.GetMetadata());

            await new NextTaskAutoStartProcessor(cache, backend, modifier, automationServiceProvider).ProcessAsync(change);

            if (triggerType.HasFlag(TriggerType.Server))
                await new NextTaskAutoCompleteProcessor(cache, backend, modifier, CompletionStateConfig.ToDictionary(x => x.Key, x => x.Value.First()), automationServiceProvider).ProcessAsync(change);

            if (triggerType.HasFlag(TriggerType.Server))
                await new NextTaskAutoRevokeProcessor(cache, backend, modifier, automationServiceProvider).ProcessAsync(change, true);

            if (triggerType.HasFlag(TriggerType.Server))
                new NextTaskRestartProcessor(cache, backend, modifier, automationServiceProvider).Process(change);
        }
    }
}
