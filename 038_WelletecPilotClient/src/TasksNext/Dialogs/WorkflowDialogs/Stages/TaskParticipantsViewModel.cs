/*
 * Manages the list of stage executors. It builds every list entry as a TaskExecutorItem, supplies
 * autocomplete and a selector dialog that are both given RootDepartmentId, and relays per-executor
 * changes through ExecutorChanged. Items added through AddOrgUnitItem are shown with their details
 * expanded. Instances compare equal by Id alone, so hashed collections treat lists with the same
 * Id as one.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages
{
    /// <summary>
    /// Измненения только в конструкторе и выборе ответственных, чтобы при выборе ответственного
    /// не устанавливался срок и тип срока
    /// </summary>
    public class TaskParticipantsViewModel : OrgUnitsListViewModel, IExecutorsManager
    {
        public TaskParticipantsViewModel(IOrgUnitItemsCollection orgUnitItemsCollection, IObjectCardViewModelContext objectCardViewModelContext,
            bool allowShowingCurrentPerson, OrgUnitAttributeConfiguration attributeConfiguration, int rootDepartmentId = 0) : base(orgUnitItemsCollection, null, objectCardViewModelContext, 
            allowShowingCurrentPerson, attributeConfiguration)
        {
            // RootDepartmentId must be assigned before the autocomplete provider is created,
            // because the provider reads it here. The default of zero is passed on unchanged.
            RootDepartmentId = rootDepartmentId;
            OrgUnitItemAutocompleteStrategy = new NewOrgUnitItemAutocompleteStrategy(_repository, this,
                new OrgUnitItemsAutocompleteProvider(_repository, objectCardViewModelContext.DialogService.UiThreadDispatcher,
                    RootDepartmentId), allowShowingCurrentPerson, attributeConfiguration);
        }

        public override string NewOrgUnitItemInputHint
        {
            get
            {
                // Unlike the responsible list, no instant hint is checked here: the configured
                // hint wins, and otherwise the executor-name resource is used.
                return _attributeConfiguration.InputHint ?? Properties.Resources.EnterExecutorNameHint;
            }
        }

        protected override void FillExecutorItemFromViewModel(OrgUnitItemBase item, IOrgUnitItemViewModel taskExecutorViewModel)
        {
            var taskExecutor = (TaskExecutorItem) item;

            taskExecutor.Deadline = taskExecutor.Deadline;
            taskExecutor.IsRelativeDeadline = taskExecutor.IsRelativeDeadline;
        }

        protected override IOrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            // Each TaskExecutorItem becomes an ExecutorItemInfo with its position, deadline and
            // relative flag, so the selector opens with the current choice. Items of other kinds
            // are skipped.
            var selectedExecutorItems = OrgUnitItems.OfType<TaskExecutorItem>()
                .Select(x => new ExecutorItemInfo(x.PositionId, x.Deadline, x.IsRelativeDeadline));

            return new NextTaskExecutorsSelectorViewModel(_context, selectedExecutorItems, _attributeConfiguration, RootDepartmentId);
        }

        public virtual string ExecutorsDialogCaption { get => Properties.Resources.TaskExecutorsDialogCaption; }

        /// <summary>
        /// Raises ExecutorChanged with this list as sender; with no subscribers nothing happens.
        /// </summary>
        public void OnExecutorChanged(TaskExecutorItem executor)
        {
            ExecutorChanged?.Invoke(this, new ExecutorChangedEventArgs(executor));
        }

        /// <summary>
        /// Always returns a TaskExecutorItem tied to this list, which the casts to TaskExecutorItem
        /// elsewhere in the class rely on.
        /// </summary>
        protected override OrgUnitItem CreateOrgUnitItem(int orgUnitId, bool fillFromPreviousItem)
        {
            return new TaskExecutorItem(_objectCardViewModelContext, this, orgUnitId);
        }

        public override OrgUnitItemBase AddOrgUnitItem(int positionId, bool fillFromPreviousItem)
        {
            // The cast assumes the base builds the item through CreateOrgUnitItem; any other item
            // type would throw InvalidCastException here.
            var executor = (TaskExecutorItem)base.AddOrgUnitItem(positionId, fillFromPreviousItem);
            executor.ShowDetails = true;
            return executor;
        }

        public event EventHandler<ExecutorChangedEventArgs> ExecutorChanged;
        public string HostId => "Stage";
        public int RootDepartmentId { get; }

        /// <summary>
        /// Hash and equality both use Id only, which keeps them consistent: two lists with the same
        /// Id are equal even if their items differ.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is TaskParticipantsViewModel p && p.Id == Id;
        }
    }

    /// <summary>
    /// Carries the executor item whose change is reported by OnExecutorChanged.
    /// </summary>
    public class ExecutorChangedEventArgs : EventArgs
    {
        public TaskExecutorItem ExecutorItem { get; }

        public ExecutorChangedEventArgs(TaskExecutorItem executorItem)
        {
            ExecutorItem = executorItem;
        }
    }
}
