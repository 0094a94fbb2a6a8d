/*
 * Matches the four task type names listed. For example, if the repository knows only Task and
 * Task_Stage, with ids 10 and 12, then Matches(12) is true and Matches(11) is false.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    /// <summary>task object, task stage, task folder, workflow task</summary>
    public class TasksTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Task",
            "Task_Stage",
            "Task_Folder",
            "Task_Workflow",
        };

        public TasksTypeFilter(IContext context) : base(context)
        {
        }

        public TasksTypeFilter(IProjectionsRepository repository) : base(repository)
        {
        }
    }
}
