using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    /// <summary>
    /// One level of a task grouping: the field grouped by and the sort direction of its groups.
    /// </summary>
    public interface INextTaskGroupingLevelItem
    {
        string Name { get; }
        GroupingField GroupingField { get; }
        bool Ascending { get; }
    }
}
