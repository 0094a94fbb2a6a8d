/*
 * Registers one review-task operation under TaskKind.Review in the inherited _operations table and
 * makes the command's availability follow that same operation.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    [System.Obsolete]
    sealed class NewReviewTaskCommand : MixedTaskCommand
    {
        private readonly ITaskOperation _operation;

        public NewReviewTaskCommand(WorkflowViewModelBase model, IDialogService dialogService, IContextWrapper context)
            : base(model, dialogService, context, null)
        {
            // Built after the base constructor has run, so it uses the base's _model, _context and
            // dialog dispatcher.
            _operation = new NewReviewTaskOperation(_model, _context, _dialogService.UiThreadDispatcher);
        }

        protected override void InitializeCommands()
        {
            _operations[TaskKind.Review] = _operation;
        }

        protected override bool CanExecute(object parameter)
        {
            // Availability depends on the review operation alone, not on other entries in
            // _operations.
            return _operation.CanExecute();
        }
    }
}
