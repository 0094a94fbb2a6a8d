using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Orders a task's versions as the task lists them among its children, the latest first.
    /// </summary>
    internal class TaskVersionsComparer : IComparer<ITask>
    {
        private readonly List<System.Guid> _children;

        public TaskVersionsComparer(IEnumerable<System.Guid> children)
        {
            _children = children.ToList();
        }

        public int Compare(ITask x, ITask y)
        {
            return _children.IndexOf(y.Id).CompareTo(_children.IndexOf(x.Id));
        }
    }
}
