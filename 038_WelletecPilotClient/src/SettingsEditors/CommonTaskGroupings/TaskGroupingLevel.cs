using Welletec.Pilot.Client.TasksNext;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings
{
    /// <summary>
    /// One level of a task grouping: its name, the field grouped by and the sort direction.
    /// </summary>
    public class TaskGroupingLevel
    {
        public string Name { get; set; }

        public GroupingField GroupingField { get; set; }

        public bool Ascending { get; set; }
    }
}
