/*
 * Serves as an IStageManager that offers no stage editing: each command reports that it can never
 * execute, the stage count is zero, and Invalidate does nothing.
 */
using Welletec.Pilot.Theme.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages
{
    /// <summary>
    /// Менеджер для системных этапов (см. <see cref="StagesListView"/>)
    /// </summary>
    internal class NullStageManager : IStageManager
    {
        /// <summary>
        /// Each read builds a new DelegateCommand whose CanExecute is always false, so bound
        /// controls stay disabled; raising CanExecuteChanged on one instance does not affect any
        /// other.
        /// </summary>
        public IRaiseCanExecuteChangedCommand AddStageCommand =>
            new DelegateCommand(() => { }, () => false);

        public IRaiseCanExecuteChangedCommand DeleteStageCommand =>
            new DelegateCommand(() => { }, () => false);

        public IRaiseCanExecuteChangedCommand SelectAllStageCommand =>
            new DelegateCommand(() => { }, () => false);

        public int StagesCount => 0;
        public bool IsReadonly => false;
        public bool IsRoleReadonly => false;
        public bool CanAddStages => false;

        public void Invalidate()
        {
        }
    }
}
