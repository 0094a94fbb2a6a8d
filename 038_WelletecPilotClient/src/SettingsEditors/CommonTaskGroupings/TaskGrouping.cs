using System.Collections.Generic;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings
{
    /// <summary>
    /// A named grouping of the task list, as the common and personal task grouping settings keep
    /// it (JSON): its levels in order, the first the outermost group.
    /// </summary>
    public class TaskGrouping
    {
        public string Title { get; set; }

        public List<TaskGroupingLevel> Levels { get; set; } = new List<TaskGroupingLevel>();
    }
}
