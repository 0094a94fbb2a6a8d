/*
 * A do-nothing IStageManager that lets a stage run without a real manager. Its commands can never
 * execute, it reports zero stages, it is neither read-only nor role read-only, it forbids adding
 * stages, and its Invalidate does nothing.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    using Microsoft.Practices.Prism.Commands;

    using Welletec.Pilot.Theme.Tools;

    internal class NullStageManager : IStageManager
    {
        public IRaiseCanExecuteChangedCommand AddStageCommand
        {
            get
            {
                // Each read builds a new command, so a handler hooked to one instance never sees
                // another's CanExecuteChanged.
                return new DelegateCommand(() => { }, () => false);
            }
        }

        public IRaiseCanExecuteChangedCommand DeleteStageCommand
        {
            get
            {
                return new DelegateCommand(() => { }, () => false);
            }
        }

        public int StagesCount
        {
            get
            {
                return 0;
            }
        }

        public bool IsReadonly
        {
            get
            {
                return false;
            }
        }

        public bool IsRoleReadonly
        {
            get
            {
                return false;
            }
        }

        public bool CanAddStages
        {
            get
            {
                return false;
            }
        }

        public void Invalidate()
        {
        }
    }
}
