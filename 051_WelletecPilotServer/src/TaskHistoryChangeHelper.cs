/*
 * Builds a history version of a task: a clone with no children, a fresh id, the task as parent,
 * the current UTC time, the TaskIsVersion flag and only the task's inheritable access.
 */
using System;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal static class TaskHistoryChangeHelper
    {
        public static DObject CreateTaskVersion(this INObject task)
        {
            var newVersion = task.Clone();
            newVersion.Children.Clear();
            newVersion.ParentId = task.Id;
            newVersion.Id = Guid.NewGuid();
            newVersion.Created = DateTime.UtcNow;
            newVersion.Attributes["TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD"] = Convert.ToInt32(true);
            newVersion.Access.Clear();
            newVersion.Access.AddDistinct(task.InheritableAccess());
            return newVersion;
        }
    }
}
