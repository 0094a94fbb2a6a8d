/*
 * Task viewer view model combining the list, details-owner and list interfaces with sorting,
 * grouping, filtering and collapsing controls. All state here is get-only, and each change is
 * exposed as an ICommand, so a view alters this state only by executing those commands.
 */
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.Client.TasksNext.TaskGroupings;
using Welletec.Pilot.Client.Extensions;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface INextTaskViewerViewModel : INextTasksListViewModel, INextTaskDetailsOwner, INextTasksList
    {
        ICommand ShowTaskTemplatesManagementViewCommand { get; }
        ICommand ShowTaskGroupingsEditorCommand { get; }
        ITaskGroupingsController TaskGroupingsController { get; }
        bool IsGroupingEnabled { get; }
        IExtensionsObserver ExtensionsObserver { get; }
        bool CanCreateNewTask { get; }
        /// <summary>
        /// Separate SortState and FilterSortState values are kept, both of type SortStateS.
        /// </summary>
        SortStateS SortState { get; }
        SortStateS FilterSortState { get; }
        ICommand SortCommand { get; }
        GroupStateS GroupState { get; }
        ICommand GroupCommand { get; }
        /// <summary>
        /// Each collapse or grouping flag has a matching command below, and none of the flags has a
        /// setter.
        /// </summary>
        bool ShowTaskGroupingsCollapsed { get; }
        bool GroupByWorkflowsAndStages { get; }
        bool ShowSubtasksCollapsed { get; }
        ICommand ShowCompletedCommand { get; }
        ICommand ShowRevokedCommand { get; }
        ICommand ShowTaskGroupingsCollapsedCommand { get; }
        ICommand ShowWorkflowsCollapsedCommand { get; }
        ICommand ShowSubtasksCollapsedCommand { get; }
        ICommand ToggleTasksGroupingByWorkflowsAndStagesCommand { get; }
    }
}
