using System.Windows.Controls;

namespace Welletec.Pilot.Client.TasksNext.Controls
{
    /// <summary>
    /// The grouped list of tasks: a group expander's path (TaskGroupingExpanderExtensions) is
    /// made of the groups between the expander and this list.
    /// </summary>
    class NextTasksListView : ListView
    {
    }
}
