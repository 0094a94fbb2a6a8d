namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems
{
    /// <summary>
    /// The list that holds task executors (a stage, the executor or responsible field of a task
    /// card): an executor tells it when it changed, and it recomputes what depends on them.
    /// </summary>
    public interface IExecutorsManager
    {
        void OnExecutorChanged(TaskExecutorItem executor);
        void Invalidate();
    }
}
