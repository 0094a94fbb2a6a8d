/*
 * Task viewer view model: the task list and template members, plus a command that opens template
 * management.
 */
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.Client.Tasks.TaskTemplates;

namespace Welletec.Pilot.Client.Tasks
{
    internal interface ITaskViewerViewModel : ITasksListViewModel, ITaskTemplateViewModel
    {
        System.Windows.Input.ICommand ShowTaskTemplatesManagementViewCommand { get; }
    }
}
