/*
 * Declares what a workflow stage editor needs to manage its executor items: commands to show the
 * executor list and remove an executor, an autocomplete strategy for new executors, and callbacks
 * the stage calls when its deadline or an executor changes.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    public interface IExecutorsManager
    {
        IRaiseCanExecuteChangedCommand ShowExecutorsListCommand { get; }
        IRaiseCanExecuteChangedCommand RemoveExecutorCommand { get; }
        NewExecutorAutocompleteStrategy ExecutorAutocompleteStrategy { get;}
        IEnumerable<ExecutorItem> ExecutorItems { get; }
        void AddExecutorItem(int positionId);
        /// <summary>
        /// Role has its own read-only flag, so it can be locked apart from the rest of the executor
        /// list.
        /// </summary>
        bool IsReadonly { get; }
        bool IsRoleReadonly { get; }
        void Invalidate();
        void OnStageDeadlineChanged();
        void OnExecutorChanged(ExecutorItem executor);
    }
}
