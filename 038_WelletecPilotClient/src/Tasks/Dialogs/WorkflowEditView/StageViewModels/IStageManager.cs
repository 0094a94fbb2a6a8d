/*
 * Manages workflow stages for the editor through add and delete commands that can raise
 * CanExecuteChanged, a stage count, read-only flags, and an Invalidate call.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    using Welletec.Pilot.Theme.Tools;

    public interface IStageManager
    {
        IRaiseCanExecuteChangedCommand AddStageCommand { get; }

        IRaiseCanExecuteChangedCommand DeleteStageCommand { get; }

        int StagesCount { get; }

        bool IsReadonly { get; }

        bool IsRoleReadonly { get; }

        bool CanAddStages { get; }

        void Invalidate();
    }
}
