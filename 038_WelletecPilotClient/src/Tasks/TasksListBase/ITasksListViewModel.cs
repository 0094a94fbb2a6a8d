/*
 * Contract a task list view binds to: the task collection and selection, loading and paging flags,
 * and commands for creating, copying, sorting, grouping, changing state, revoking and discarding
 * tasks.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;

namespace Welletec.Pilot.Client.Tasks.TasksListBase
{
    internal interface ITasksListViewModel : ITaskTemplateViewModel
    {
        /// <summary>
        /// Exposed as a CollectionViewSource, so the view binds to a view over the tasks rather
        /// than to a raw list.
        /// </summary>
        CollectionViewSource Tasks { get; }
        List<ITaskNodeViewModel> SelectedNodes { get; }
        Request SelectedObjectId { get; }
        IExtensionsObserver ExtensionsObserver { get; }
        ICommand OnDoubleClickCommand { get; }
        bool IsLoading { get; }
        bool CanLoadMoreTasks { get; }
        ICommand LoadMoreTasksCommand { get; }
        bool CanCreateNewTask { get; }
        ICommand CreateNewTaskCommand { get; }
        ICommand CreateNewAgreementTaskCommand { get; }
        ICommand CreateNewReviewTaskCommand { get; }
        ICommand CreateCopyTaskCommand { get; }
        ICommand EditWorkflowCommand { get; }
        /// <summary>
        /// Sort and group state sit beside their commands so the view can reflect the current
        /// choice.
        /// </summary>
        SortStateS SortState { get; }
        ICommand SortCommand { get; }
        GroupStateS GroupState { get; }
        ICommand GroupCommand { get; }
        ICommand SetStateCommand { get; }
        ICommand RevokeAllCommand { get; }
        ICommand DiscardCommand { get; }
    }
}
