/*
 * Lets the user choose stage executors with a deadline and a role for each, through a positions
 * selector dialog, and rebuilds the displayed list from that choice. Current role items seed the
 * dialog as position, deadline and role triples, and the selector view model also receives the
 * context's settings provider. On OK, the display collection is cleared, refilled with one role
 * item per entry and closed with a new-executor placeholder, and then the executors manager is
 * invalidated. Cancel leaves the list as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutorRole;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    class ShowExecutorRoleListCommand : SimpleCommand
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;
        private readonly IExecutorsManager _executionManager;
        /// <summary>
        /// This getter yields role items, whose role is carried into the dialog along with position
        /// and deadline.
        /// </summary>
        private readonly Func<IEnumerable<ExecutorRoleItem>> _getExecutorItemsFunc;
        private readonly Func<ObservableCollection<ExecutorItemBase>> _getDisplayExecutorItemsFunc;

        public ShowExecutorRoleListCommand(IExecutorsManager executionManager, IDialogService dialogService, 
            IContextWrapper context, Func<IEnumerable<ExecutorRoleItem>> getExecutorItemsFunc, 
            Func<ObservableCollection<ExecutorItemBase>> getDisplayExecutorItemsFunc)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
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
            {
                throw new ArgumentNullException("executionManager");
            }
            _executionManager = executionManager;
            _dialogService = dialogService;
            _context = context;
            // The repository is fetched once and passed to every role item created in Execute.
            _repository = _context.GetRepository();
            _getExecutorItemsFunc = getExecutorItemsFunc;
            _getDisplayExecutorItemsFunc = getDisplayExecutorItemsFunc;
            Hint = LocalizationResources.StageExecutorsHint;
        }

        public override void Execute()
        {
            var view = new PositionsSelectorView();
            // This is a deferred query, read only when the view model enumerates it; each item
            // contributes its position, deadline and role.
            var selected = _getExecutorItemsFunc().Select(x => new ExecutorRoleItemInfo(x.ExecutorPositionId, x.Deadline, x.Role));
            var viewModel = new TaskExecutorRolesSelectorViewModel(_context, _context.GetSettingsProvider(), view, selected);
            view.DataContext = viewModel;
            var opt = new DialogOptions(LocalizationResources.TaskExecutorsDialogCaption);
            var result = _dialogService.ShowDialog(view, opt);
            // Anything other than a true result, null included, ends here without changes.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            // The list is replaced wholesale. For example, three chosen entries give four items:
            // three role items followed by the placeholder.
            _getDisplayExecutorItemsFunc().Clear();
            // Cast requires every entry in Executors to be a TaskExecutorRoleViewModel; any other
            // entry makes it throw InvalidCastException during the loop.
            foreach (var item in viewModel.Executors.Cast<TaskExecutorRoleViewModel>())
            {
                // The role stored is the one selected in the dialog for that entry, along with its
                // position and deadline.
                _getDisplayExecutorItemsFunc().Add(new ExecutorRoleItem(_repository, _executionManager, item.PositionId, item.Deadline, item.SelectedRole));
            }
            // The placeholder is added last, after all role items.
            _getDisplayExecutorItemsFunc().Add(new NewExecutorItem(_executionManager));
            _executionManager.Invalidate();
        }

        public override bool CanExecute()
        {
            // This is gated only by the manager's read-only flag, the same as the other executor
            // commands.
            return !_executionManager.IsReadonly;
        }
    }
}
