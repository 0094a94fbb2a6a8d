using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// A workflow stage as its executors see it: its place in the workflow, its executors, the
    /// task types it allows, and the workflow's values and attachments a new executor's task is
    /// filled from.
    /// </summary>
    public interface IWorkflowExecutorsManager : IExecutorsManager
    {
        long Index { get; }
        IOrgUnitItemsCollection Items { get; }
        IEnumerable<OrgUnitItem> OrgUnitItems { get; }
        List<TaskTypeItem> WorkflowTaskTypes { get; }
        bool PreferRelativeDeadline { get; }
        IReadOnlyList<INodeViewModel> ObjectAttachments { get; }
        IReadOnlyList<string> FileAttachments { get; }

        bool StageIsStarted();
        WorkflowExecutorItem GetPreviousExecutorItem();
        IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true);
    }
}
