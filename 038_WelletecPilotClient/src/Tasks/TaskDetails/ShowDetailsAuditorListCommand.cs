/*
 * Opens a position-selector dialog pre-filled with the task-details auditors. When the user
 * confirms, it rebuilds the displayed auditor list from the chosen positions and writes an auditor
 * set to every task shown in the details. The constructor captures the auditors view model's
 * collections and the view model itself once, so every Execute call works on those same instances.
 * UpdateTaskAuditors takes the auditor ids from the view model's ExecutorItems rather than from
 * the dialog, and commits each task through its own modifier.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.TaskDetails;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.TaskDetails
{
    [System.Obsolete]
    class ShowDetailsAuditorListCommand : SimpleCommand, Welletec.Pilot.Theme.Tools.IRaiseCanExecuteChangedCommand
    {
        private readonly TaskDetailsViewModel _model;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;

        /// <summary>
        /// The auditors view model's executor items, read only to pre-select positions in the
        /// dialog.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<AuditorExecutorItem> _executorItems;
        /// <summary>
        /// Receives the dialog result; it is cleared and refilled on each confirmed selection.
        /// </summary>
        private readonly ObservableCollection<ExecutorItemBase> _displayExecutorItems;
        /// <summary>
        /// The auditors view model itself, handed to each new AuditorExecutorItem.
        /// </summary>
        private readonly IExecutorsManager _executorsManager;
        private readonly IProjectionsRepository _repository;

        public ShowDetailsAuditorListCommand(TaskDetailsViewModel model, IDialogService dialogService, IContextWrapper context)
        {
            _model = model;
            _dialogService = dialogService;
            _context = context;
            _repository = context.GetRepository();

            _executorItems = model.AuditorsViewModel.ExecutorItems;
            _displayExecutorItems = model.AuditorsViewModel.DisplayExecutorItems;
            _executorsManager = _model.AuditorsViewModel;
        }

        public override void Execute()
        {
            var view = new PositionsSelectorView();
            // Lazy projection; only each item's position id reaches the selector.
            var executors = _executorItems.Select(x => new AuditorExecutorItemInfo(x.ExecutorPositionId));
            var viewModel = new TaskAuditorsSelectorViewModel(_context, executors);

            view.DataContext = viewModel;
            var options = new DialogOptions(LocalizationResources.TaskAuditorsDialogCaption);
            var dialogResult = _dialogService.ShowDialog(view, options);
            // A false or null result (cancel or close) leaves both the displayed list and the
            // tasks unchanged.
            if (dialogResult != true) return;

            _displayExecutorItems.Clear();
            // ToList snapshots the selection before iterating, and the typed foreach casts each
            // element, so an element of another type throws InvalidCastException.
            foreach (TaskExecutorViewModel executor in viewModel.Executors.ToList())
            {
                _displayExecutorItems.Add(new AuditorExecutorItem(_repository, _executorsManager, executor.PositionId));
            }

            UpdateTaskAuditors();
        }

        private void UpdateTaskAuditors()
        {
            // Position ids of the current auditors; this one list is passed to every task.
            var auditorReplicationIds = _model.AuditorsViewModel.ExecutorItems
                                              .Select(i => i.ExecutorPositionId)
                                              .ToList();

            foreach (var currentTask in _model.Tasks)
            {
                // A new modifier per task, so each Apply commits a single task's change; with no
                // tasks nothing is written.
                var modifier = _repository.NewTaskModifier();

                var currentTaskSourceObject = currentTask.Source;
                var taskAuditorsBuilder = modifier.Edit(currentTaskSourceObject.Id);

                taskAuditorsBuilder.SetAuditors(auditorReplicationIds);

                modifier.Apply();
            }
        }
    }
}
