/*
 * Clears the state attribute named by AttributeName on workflows reached from the triggering
 * tasks. Task objects from the context are mapped to their workflows, with duplicates dropped by
 * Id. Each workflow's stages that have a non-NONE state are reset along with their task
 * descendants. The workflow itself is reset only when at least one stage was. Every reset goes
 * through SetObjectState, so it takes effect only where a transition to NONE_STATE_ID is defined.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class RecalculateWorkflowStates : WorkflowProcessingActivity
    {
        private string _attributeName;
        /// <summary>
        /// Read lazily and cached in the field; a null result is not cached, so the lookup repeats
        /// on the next access.
        /// </summary>
        public string AttributeName => _attributeName ?? (_attributeName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.AttributeName));

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);

            // Keyed by workflow Id so a workflow reached from several tasks is processed once.
            var workflows = new Dictionary<Guid, INObject>();
            var types = backend.GetTypes();
            foreach (var task in objectsToExecute)
            {
                var type = types[task.TypeId];
                // Objects of non-task types among the executed objects contribute no workflow.
                if (!type.IsTaskType())
                    continue;

                var workflow = await GetWorkflowAsync(task, types, backend);
                if (workflow != null && !workflows.ContainsKey(workflow.Id))
                    workflows.Add(workflow.Id, workflow);
            }

            foreach (var workflow in workflows.Values)
            {
                modifier.MarkForPotentialChange(workflow);
                var stages = await GetStagesAsync(workflow, types, backend);
                bool reset = false;
                foreach (var stage in stages)
                {
                    modifier.MarkForPotentialChange(stage);
                    var currentStateId = stage.Attributes[AttributeName].GuidValue;
                    if (currentStateId != SystemStates.NONE_STATE_ID)
                    {
                        await ResetStateRecursivelyAsync(stage, backend, modifier, types, context.InitiatingPerson);
                        reset = true;
                    }
                }

                // Example: with three stages, one of them in a non-NONE state, reset becomes true
                // and the workflow is cleared too; if all three are already NONE, the workflow
                // keeps its state.
                if (reset)
                {
                    var currentStateId = workflow.Attributes[AttributeName].GuidValue;
                    if (currentStateId != SystemStates.NONE_STATE_ID)
                        modifier.EditObject(workflow).SetObjectState(workflow, AttributeName, SystemStates.NONE_STATE_ID, backend.GetMetadata(), context.InitiatingPerson);
                }
            }
        }

        /// <summary>
        /// Resets obj, then walks its children depth-first, loading each by ObjectId. Non-task
        /// children and everything below them are skipped. An object already at NONE is not edited,
        /// but its children are still visited.
        /// </summary>
        private async Task ResetStateRecursivelyAsync(INObject obj, IModifierBackend backend, IModifierBase modifier, IReadOnlyDictionary<int, INType> types, INPerson person)
        {
            var currentStateId = obj.Attributes[AttributeName].GuidValue;
            if (currentStateId != SystemStates.NONE_STATE_ID)
            {
                var builder = modifier.EditObject(obj).SetObjectState(obj, AttributeName, SystemStates.NONE_STATE_ID, backend.GetMetadata(), person);
                var type = types[obj.TypeId];
                // A history item is saved only when obj's own type is a task type.
                if (type.IsTaskType())
                    builder.SaveHistoryItem();
            }

            foreach (var child in obj.Children)
            {
                INObject childTask = await backend.GetObjectAsync(child.ObjectId);
                var type = types[childTask.TypeId];
                if (!type.IsTaskType())
                    continue;

                await ResetStateRecursivelyAsync(childTask, backend, modifier, types, person);
            }
        }
    }
}
