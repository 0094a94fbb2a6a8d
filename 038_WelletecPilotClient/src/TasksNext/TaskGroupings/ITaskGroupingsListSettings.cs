using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    /// <summary>
    /// The common and personal task groupings read from the stored task grouping setting.
    /// </summary>
    public interface ITaskGroupingsListSettings
    {
        IEnumerable<INextTaskGroupingItem> PersonalGroupings { get; }
        IEnumerable<INextTaskGroupingItem> CommonGroupings { get; }
    }
}
