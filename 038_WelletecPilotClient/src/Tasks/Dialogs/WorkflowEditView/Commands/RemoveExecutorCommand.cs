/*
 * Removes one executor from a stage's displayed list by its position id and then invalidates the
 * shared executors manager; the command is disabled while that manager is read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    class RemoveExecutorCommand : SimpleCommand<int?>
    {
        /// <summary>
        /// Supplies the items searched for a match. Removal from the display collection uses that
        /// collection's equality, so a match is removed only if the display collection holds an
        /// equal item.
        /// </summary>
        private readonly Func<IEnumerable<ExecutorItem>> _getExecutorItemsFunc;
        private readonly Func<ObservableCollection<ExecutorItemBase>> _getDisplayExecutorItemsFunc;
        private readonly IExecutorsManager _executionManager;

        public RemoveExecutorCommand(Func<IEnumerable<ExecutorItem>> getExecutorItemsFunc, Func<ObservableCollection<ExecutorItemBase>> getDisplayExecutorItemsFunc,
             IExecutorsManager executionManager)
        {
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

            _getExecutorItemsFunc = getExecutorItemsFunc;
            _getDisplayExecutorItemsFunc = getDisplayExecutorItemsFunc;
            _executionManager = executionManager;
        }

        public override void Execute(int? executorPositionId)
        {
            // Only the first item with that position id is used. For example, with items at
            // positions 5 and 7, Execute(7) removes the second item and Execute(9) finds nothing.
            var toRemove = _getExecutorItemsFunc().FirstOrDefault(x => x.ExecutorPositionId == executorPositionId);
            // When nothing matches, the list is left unchanged and Invalidate is not called.
            if (toRemove == null)
                return;
            _getDisplayExecutorItemsFunc().Remove(toRemove);
            _executionManager.Invalidate();
        }

        public override bool CanExecute(int? executorPositionId)
        {
            // The argument is ignored here; availability depends only on the manager's read-only
            // flag.
            return !_executionManager.IsReadonly;
        }
    }
}
