/*
 * Declares what a task list exposes to its context menus: the current selection, the repository
 * and services the menu items consult to build their entries, and the commands those items bind
 * to. NextTasksListViewModelBase implements it and builds a fresh selection list on each read of
 * SelectedTasks.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using IExtensionsService = Welletec.Pilot.Common.IExtensionsService;
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    /// <summary>
    /// A task list as its context menus see it: the selection, the services the menu items read,
    /// and the commands they run.
    /// </summary>
    public interface INextTasksListViewModel
    {
        /// <summary>
        /// Read-only for callers; the implementation walks the whole node tree on every read.
        /// </summary>
        IReadOnlyList<INextTaskTreeNode> SelectedTasks { get; }
        IProjectionsRepository Repository { get; }
        IViewModelContext ViewModelContext { get; }
        ITaskTypesService TaskTypesService { get; }
        ITaskTemplatesProvider TaskTemplatesProvider { get; }
        IExtensionsService ExtensionsService { get; }

        /// <summary>
        /// Each concrete list supplies its own double-click behaviour, because the base class
        /// leaves this abstract.
        /// </summary>
        ICommand OnTaskDoubleClickCommand { get; }
        ICommand CreateNewTaskCommand { get; }
        ICommand CreateNewWorkflowCommand { get; }
        ICommand CreateNewSubTaskCommand { get; }
        ICommand CreateNewSubWorkflowCommand { get; }
        ICommand CreateTaskFromTemplateCommand { get; }
        ICommand CreateWorkflowFromTemplateCommand { get; }
        ICommand CreateSubTaskFromTemplateCommand { get; }
        ICommand CreateSubWorkflowFromTemplateCommand { get; }
        ICommand EditWorkflowCommand { get; }
        ICommand SetStateCommand { get; }
        ICommand CopyLinkCommand { get; }
        ICommand NavigateCommand { get; }
    }
}
