using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    /// <summary>
    /// A named task grouping as the task lists offer it; its levels nest in list order.
    /// </summary>
    public interface INextTaskGroupingItem
    {
        string Title { get; }
        IEnumerable<INextTaskGroupingLevelItem> Levels { get; }
    }
}
