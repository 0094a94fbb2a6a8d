/*
 * Lets the user choose one new executor for every task the details view holds and writes that
 * choice to all of them in one batch. Execute opens a positions selector prefilled with the
 * current executor, reads the single executor picked, then builds one task modifier that changes
 * each task's executor and deadline before applying everything at once. Nothing is written if the
 * dialog is cancelled or no executor comes back.
 */
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.TaskDetails.ViewModels;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.TaskDetails
{
    /// <summary>
    /// Picks another executor for the tasks the details show (one position, the deadline kept) and
    /// writes it to each task.
    /// </summary>
    [System.Obsolete]
    class ShowExecutorCommand : SimpleCommand, Welletec.Pilot.Theme.Tools.IRaiseCanExecuteChangedCommand
    {
        private readonly TaskDetailsViewModel _model;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;

        public ShowExecutorCommand(TaskDetailsViewModel model, IDialogService dialogService, IContextWrapper context)
        {
            _model = model;
            _dialogService = dialogService;
            _context = context;
        }

        public override void Execute()
        {
            var view = new PositionsSelectorView();
            var current = _model.Executor;
            // The selector starts from the current executor's position and date, or empty when the
            // model has none.
            var viewModel = new SingleExecutorSelectorViewModel(_context, current != null ? new ExecutorItemInfo(current.Position, current.Date) : null, 0);
            view.DataContext = viewModel;
            // Only an explicit true result goes on; false or null from the dialog leaves the tasks
            // untouched.
            if (_dialogService.ShowDialog(view, new DialogOptions(LocalizationResources.TaskExecutorsDialogCaption)) != true)
                return;

            // The selector is single-choice, so only the first entry counts; an empty list ends
            // the command without changes.
            var executor = viewModel.Executors.FirstOrDefault();
            if (executor == null)
                return;

            // One modifier collects the updates for all tasks, so Apply writes them together once
            // the loop has finished.
            var modifier = _context.GetRepository().NewTaskModifier();
            foreach (var task in _model.Tasks)
                modifier.UpdateTask(task.Id, executor.PositionId).SetDeadline(executor.Deadline, false);
            modifier.Apply();
        }
    }
}
