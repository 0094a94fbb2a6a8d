using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems
{
    /// <summary>
    /// The list that holds task executors (a stage, the executor or responsible field of a task
    /// card), an org-unit list: an executor tells it when it changed, and it recomputes what
    /// depends on them.
    /// </summary>
    public interface IExecutorsManager : IOrgUnitsListManager
    {
        void OnExecutorChanged(TaskExecutorItem executor);
        void Invalidate();
    }
}
