/*
 * Lets the user pick task auditors in a positions selector dialog and, on confirmation, rebuilds
 * the stage's displayed list from that pick. The current items seed the dialog as preselected
 * positions. After OK, the display collection is cleared, refilled with one auditor item per
 * chosen position and closed with a trailing new-executor placeholder, and then the shared
 * executors manager is invalidated. Cancelling leaves the list untouched, and the command is
 * unavailable while the manager is read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    class ShowAuditorListCommand : SimpleCommand
    {
        private readonly IExecutorsManager _executionManager;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;
        private readonly Func<IEnumerable<ExecutorItem>> _getExecutorItemsFunc;
        private readonly Func<ObservableCollection<ExecutorItemBase>> _getDisplayExecutorItemsFunc;

        public ShowAuditorListCommand(IExecutorsManager executionManager, IDialogService dialogService, 
            IContextWrapper context, Func<IEnumerable<ExecutorItem>> getExecutorItemsFunc,
            Func<ObservableCollection<ExecutorItemBase>> getDisplayExecutorItemsFunc)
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
            // The repository is fetched once here and handed to every auditor item that Execute
            // creates.
            _repository = context.GetRepository();
            _getExecutorItemsFunc = getExecutorItemsFunc;
            _getDisplayExecutorItemsFunc = getDisplayExecutorItemsFunc;
            // The hint text comes from localized resources and is set once at construction.
            Hint = LocalizationResources.AuditorListHint;
        }

        public override void Execute()
        {
            var view = new PositionsSelectorView();
            // This is a deferred LINQ query: positions are read from the current items only when
            // the view model enumerates it.
            var selected = _getExecutorItemsFunc().Select(x => new AuditorExecutorItemInfo(x.ExecutorPositionId));
            var viewModel = new TaskAuditorsSelectorViewModel(_context, view, selected);
            view.DataContext = viewModel;
            var opt = new DialogOptions(LocalizationResources.TaskAuditorsDialogCaption);
            var result = _dialogService.ShowDialog(view, opt);
            // A null result counts as a cancel, the same as false, and leaves the displayed list
            // unchanged.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            // The whole list is replaced, not merged. For example, choosing three positions leaves
            // four entries: three auditor items plus the placeholder appended below.
            _getDisplayExecutorItemsFunc().Clear();
            // ToList copies the dialog's selection before any items are added to the display
            // collection.
            foreach (var item in viewModel.Executors.ToList())
            {
                _getDisplayExecutorItemsFunc().Add(new AuditorExecutorItem(_repository, _executionManager, item.PositionId));
            }

            // The placeholder is added after all the chosen auditors, so it ends up as the last
            // entry.
            _getDisplayExecutorItemsFunc().Add(new NewExecutorItem(_executionManager));
            // Invalidate runs only on the confirmed path, after the list has been rebuilt.
            _executionManager.Invalidate();
        }

        public override bool CanExecute()
        {
            return !_executionManager.IsReadonly;
        }
    }
}
