using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    /// <summary>
    /// The workflow dialog as its create, edit and save-as-template commands see it: the workflow's
    /// values and stages, and the dialog's end.
    /// </summary>
    interface ICreateWorkflowModelInteraction
    {
        Guid CurrentWorkflowId { get; }
        IEnumerable<IWorkflowStageViewModel> Stages { get; }
        IList<WorkflowExecutorItem> RemovedTasks { get; }

        bool CanCreate();
        IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true);
        string GetSerializedChange(bool isTemplate);

        /// <summary>
        /// Closes the dialog; a created workflow is selected in the list the dialog came from.
        /// </summary>
        void OnFinish(bool result, INObject createdObj = null);
    }
}
