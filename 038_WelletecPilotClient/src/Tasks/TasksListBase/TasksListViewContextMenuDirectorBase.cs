/*
 * Holds the context menu parts that derived task-list directors share: state transitions or
 * discard, a sort submenu and a grouping submenu. Each part reads its state and commands from
 * ViewModel, so ViewModel must be set before any menu is built. SortProperties supplies the
 * properties and captions for both the sort submenu and the grouping submenu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TasksListBase
{
    /// <summary>
    ///     Предоставляет возможность построить контекстное меню для задачи
    /// </summary>
    internal abstract class TasksListViewContextMenuDirectorBase : ContextMenuDirectorBase
    {
        /// <summary>
        /// The keys describe TaskNodeViewModel properties. Their Name is compared with the
        /// PropertyName of SortState and GroupState, and it becomes the property name in each menu
        /// command parameter.
        /// </summary>
        public static readonly Dictionary<PropertyDescription, string> SortProperties = new Dictionary<PropertyDescription, string>
        {
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.Title), LocalizationResources.TaskSortSubjectCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.Initiator), LocalizationResources.TaskSortInitiatorCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.Executor), LocalizationResources.TaskSortExecutorCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.TagsString), LocalizationResources.TaskSortTagsCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.DateOfAssignment), LocalizationResources.TaskSortDateOfIssueCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.Deadline), LocalizationResources.TaskSortDeadlineCaption},
            {PropertyDescription.FromPropExpression<TaskNodeViewModel>(x=>x.DateOfStart), LocalizationResources.TaskSortStartCaption},
        };

        protected internal ITasksListViewModel ViewModel { get; set; }

        /// <summary>
        /// Transition items appear only when no selected node is Local, which also holds for an
        /// empty selection. Discard appears only when the selection is non-empty and every node is
        /// Local. A mixed selection gets neither.
        /// </summary>
        protected void BuildStateTransitionsMenu(IContextMenuBuilder contextMenu, List<ITaskNodeViewModel> selection)
        {
            if (selection.All(x => x.SynchronizationState != LocalStorage.SynchronizationState.Local))
            {
                var builder = new TaskTransitionCommandsBuilder();
                builder.AddTransitionItems(contextMenu, ViewModel, true);
            }

            if (selection.Any() && selection.All(node => node.SynchronizationState == LocalStorage.SynchronizationState.Local))
            {
                contextMenu.AddItem("miDiscard").WithCommand(ViewModel.DiscardCommand);
            }
        }

        protected void AddSortItem(ContextMenuBuilder contextMenu)
        {
            // When no sort state is set, the icon treats the direction as ascending.
            var listSortDirection = ViewModel.SortState?.SortDirection ?? ListSortDirection.Ascending;
            IContextMenuBuilder sortMenu = contextMenu.AddItem("miSort").WithHeader(LocalizationResources.MenuSort)
                .WithIcon((listSortDirection == ListSortDirection.Ascending) ? Icons.Instance.AscSortIcon : Icons.Instance.SortIcon)
                .CreateSubMenu(null);

            foreach (var sortDescriptor in SortProperties)
            {
                // The item for the current sort property carries the inverted direction, so
                // picking it again flips the order. For example, Deadline ascending yields an item
                // with parameter Deadline descending. Every other item sorts ascending.
                if (ViewModel.SortState != null && ViewModel.SortState.PropertyName == sortDescriptor.Key.Name)
                {
                    sortMenu.AddItem("mi" + ViewModel.SortState.SortDirection + sortDescriptor.Key.Name)
                        .WithHeader(sortDescriptor.Value)
                        .WithCommand(ViewModel.SortCommand)
                        .WithCommandParameter(new SortStateS(sortDescriptor.Key.Name, MenuItemsProvider.InvertSortDirection(ViewModel.SortState.SortDirection)))
                        .WithIcon(MenuItemsProvider.GetSortIcon(ViewModel.SortState.SortDirection));
                }
                else
                {
                    sortMenu.AddItem("miAscending")
                        .WithHeader(sortDescriptor.Value)
                        .WithCommand(ViewModel.SortCommand)
                        .WithCommandParameter(new SortStateS(sortDescriptor.Key.Name, ListSortDirection.Ascending));
                }
            }
        }

        protected void AddGroupingItem(ContextMenuBuilder contextMenu)
        {
            // The "none" item is checked when GroupState is null, and it passes null as its
            // parameter.
            IContextMenuBuilder groupingMenu = contextMenu.AddItem("miGrouping").WithHeader(LocalizationResources.MenuGrouping)
                .WithIcon(Icons.Instance.GroupIcon).CreateSubMenu(null);

            groupingMenu.AddCheckableItem("miGroupingNone")
                .WithIsChecked(ViewModel.GroupState == null)
                .WithHeader("(" + Welletec.Pilot.VisualElements.Properties.Resources.NoString + ")")
                .WithCommand(ViewModel.GroupCommand)
                .WithCommandParameter(null);

            foreach (var sortDescriptor in SortProperties)
            {
                // Each property item is checked when it matches GroupState's property. The second
                // GroupStateS argument is true only for DateTime or DateTime? properties.
                groupingMenu.AddCheckableItem("miGrouping" + sortDescriptor.Key.Name)
                    .WithIsChecked(ViewModel.GroupState != null && ViewModel.GroupState.PropertyName == sortDescriptor.Key.Name)
                    .WithHeader(sortDescriptor.Value)
                    .WithCommand(ViewModel.GroupCommand)
                    .WithCommandParameter(new GroupStateS(
                        sortDescriptor.Key.Name,
                        sortDescriptor.Key.Type == typeof(DateTime) || sortDescriptor.Key.Type == typeof(DateTime?)));
            }
        }
    }
}
