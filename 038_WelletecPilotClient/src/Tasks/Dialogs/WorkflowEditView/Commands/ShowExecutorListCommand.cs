/*
 * Lets the user choose stage executors, each with a deadline, in a positions selector dialog and
 * replaces the displayed executor list with the result. Existing items are passed in as
 * preselected position and deadline pairs. On OK, the display collection is cleared, refilled with
 * one executor item per chosen entry carrying its position and deadline, and ended with a
 * new-executor placeholder; then the shared executors manager is invalidated. Cancel changes
 * nothing, and the command is disabled while the manager is read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    class ShowExecutorListCommand : SimpleCommand
    {
        private readonly IDialogService _dialogService;
        protected readonly IContextWrapper _context;
        protected readonly IProjectionsRepository _repository;
        private readonly Func<IEnumerable<ExecutorItem>> _getExecutorItemsFunc;
        /// <summary>
        /// This is the collection that Execute clears and refills. It is fetched anew on every use,
        /// not cached.
        /// </summary>
        private readonly Func<ObservableCollection<ExecutorItemBase>> _getDisplayExecutorItemsFunc;
        private readonly IExecutorsManager _executionManager;

        public ShowExecutorListCommand(IExecutorsManager executionManager, IDialogService dialogService, IContextWrapper context,
             Func<IEnumerable<ExecutorItem>> getExecutorItemsFunc, Func<ObservableCollection<ExecutorItemBase>> getDisplayExecutorItemsFunc)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (getExecutorItemsFunc == null)
            {
                throw new ArgumentNullException("getExecutorItemsFunc");
            }
            if (getDisplayExecutorItemsFunc == null)
            {
                throw new ArgumentNullException("getDisplayExecutorItemsFunc");
            }
            if (executionManager == null)
                throw new ArgumentNullException("executionManager");
            _executionManager = executionManager;
            _dialogService = dialogService;
            _context = context;
            // The repository is obtained once from the context and reused for every executor item
            // built in Execute.
            _repository = context.GetRepository();
            _getExecutorItemsFunc = getExecutorItemsFunc;
            _getDisplayExecutorItemsFunc = getDisplayExecutorItemsFunc;
            // This is the same hint resource used by the role-based executor command.
            Hint = LocalizationResources.StageExecutorsHint;
        }


        public override void Execute()
        {
            var view = new PositionsSelectorView();
            // This is a deferred query. Each current item contributes its position and deadline,
            // so the dialog opens with the existing deadlines.
            var selected =
                _getExecutorItemsFunc().Select(x => new ExecutorItemInfo(x.ExecutorPositionId, x.Deadline));
            var viewModel = new TaskExecutorsSelectorViewModel(_context, view, selected);
            view.DataContext = viewModel;
            var opt = new DialogOptions(LocalizationResources.TaskExecutorsDialogCaption);
            var result = _dialogService.ShowDialog(view, opt);
            // A null or false dialog result returns early, leaving the list and the manager
            // untouched.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            // The old entries are discarded rather than merged. For example, two chosen positions
            // yield three entries: two executor items and the placeholder.
            _getDisplayExecutorItemsFunc().Clear();
            // ToList copies the dialog's selection before the loop adds to the display collection.
            foreach (var item in viewModel.Executors.ToList())
            {
                // The deadline comes from the dialog entry, so a deadline edited in the dialog
                // replaces the earlier one.
                _getDisplayExecutorItemsFunc().Add(new ExecutorItem(_repository, _executionManager, item.PositionId, item.Deadline));
            }
            // The placeholder is appended after every chosen executor, so it stays last.
            _getDisplayExecutorItemsFunc().Add(new NewExecutorItem(_executionManager));
            _executionManager.Invalidate();
        }

        public override bool CanExecute()
        {
            // While the manager is read-only, the dialog cannot be opened through this command.
            return !_executionManager.IsReadonly;
        }

    }
}
