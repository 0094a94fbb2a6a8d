/*
 * Base for context menu directors of the tasks list, giving each of them a settable reference to
 * the list view model.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    internal abstract class NextTasksListViewContextMenuDirectorBase : ContextMenuDirectorBase
    {
        protected internal INextTasksListViewModel ViewModel { get; set; }
    }
}
