/*
 * Resets one state attribute to the none state on the workflows reached from this activity's
 * objects, and on their stages and the task objects nested below them. RunAsync first gathers the
 * distinct workflows of the task-typed root objects. For each workflow it marks the workflow and
 * its stages for potential change and walks every stage that is not yet in the none state. It then
 * resets the workflow itself if any of its stages was walked. Every edit goes through the
 * modifier, and SetObjectState applies it only when a transition to the none state exists.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class RecalculateWorkflowStates : WorkflowProcessingActivity
    {
        /// <summary>
        /// Cached attribute name, filled on the first read of AttributeName.
        /// </summary>
        private string _attributeName;

        /// <summary>
        /// Reads the activity parameter once and keeps it; if the parameter comes back null, it is
        /// read again on every access.
        /// </summary>
        public string AttributeName => _attributeName ?? (_attributeName = this.GetValue<string>(AutomationParams.AttributeName));

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var rootObjects = await ActivityExtensions.GetObjectsToExecuteAsync(context, backend, this);
            // Keyed by workflow id, so that several tasks of one workflow give one entry; for
            // example, three tasks under the same workflow cause that workflow to be processed
            // once.
            var workflows = new Dictionary<Guid, INObject>();
            var types = backend.GetTypes();

            foreach (var item in rootObjects)
            {
                // Only task-typed root objects are used to find a workflow; other objects are
                // skipped.
                if (types[item.TypeId].IsTaskType())
                {
                    var workflow = await GetWorkflowAsync(item, types, backend);
                    // Tasks with no workflow are skipped, and a workflow already collected is not
                    // added again.
                    if (workflow != null && !workflows.ContainsKey(workflow.Id))
                    {
                        workflows.Add(workflow.Id, workflow);
                    }
                }
            }

            foreach (var workflow in workflows.Values)
            {
                modifier.MarkForPotentialChange(workflow);
                var stages = await GetStagesAsync(workflow, types, backend);

                var changedSubTree = false;
                foreach (var stage in stages)
                {
                    modifier.MarkForPotentialChange(stage);
                    // A stage already in the none state is left alone, and its subtree is not
                    // walked.
                    if (stage.Attributes[AttributeName].GuidValue != SystemStates.NONE_STATE_ID)
                    {
                        await ResetStateRecursivelyAsync(stage, backend, modifier, types, context.InitiatingPerson);
                        changedSubTree = true;
                    }
                }

                // The workflow is reset only when at least one stage was walked; if every stage
                // was already none, the workflow keeps its state.
                if (changedSubTree)
                {
                    if (workflow.Attributes[AttributeName].GuidValue != SystemStates.NONE_STATE_ID)
                    {
                        modifier.EditObject(workflow)
                            .SetObjectState(
                                workflow,
                                AttributeName,
                                SystemStates.NONE_STATE_ID,
                                backend.GetMetadata(),
                                context.InitiatingPerson);
                    }
                }
            }
        }

        /// <summary>
        /// Resets obj if needed, then descends only into children whose type is a task type;
        /// non-task children and everything under them are not visited. Unlike the stage check in
        /// RunAsync, the walk continues into the children even when obj itself is already in the
        /// none state.
        /// </summary>
        private async Task ResetStateRecursivelyAsync(
            INObject obj,
            IModifierBackend backend,
            IModifierBase modifier,
            IReadOnlyDictionary<int, INType> types,
            INPerson person)
        {
            if (obj.Attributes[AttributeName].GuidValue != SystemStates.NONE_STATE_ID)
            {
                var builder = modifier
                .EditObject(obj)
                .SetObjectState(
                    obj,
                    AttributeName,
                    SystemStates.NONE_STATE_ID,
                    backend.GetMetadata(),
                    person);
                // A history item is saved only for task-typed objects, so a stage of another type
                // is reset without one.
                if (types[obj.TypeId].IsTaskType())
                {
                    builder.SaveHistoryItem();
                }
            }

            foreach (var child in obj.Children)
            {
                // Each child is loaded from the backend one at a time; with
                // ConcurrentDatabaseBackend, this load throws if the child changed after the
                // snapshot.
                var childObj = await backend.GetObjectAsync(child.ObjectId);
                if (types[childObj.TypeId].IsTaskType())
                {
                    await ResetStateRecursivelyAsync(childObj, backend, modifier, types, person);
                }
            }
        }
    }
}
