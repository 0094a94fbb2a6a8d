/*
 * Tells whether an object is a task. It returns true if the object has old-style task children or
 * carries the task-state attribute key below, and false otherwise.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal static class DObjectExt
    {
        public static bool IsTask(this DObject obj)
        {
            if (obj.OldChildren.Tasks.Count > 0)
                return true;
            if (obj.Attributes.Keys.Contains("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"))
                return true;
            return false;
        }
    }
}
