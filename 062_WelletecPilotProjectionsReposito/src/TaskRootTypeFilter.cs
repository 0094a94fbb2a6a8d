/*
 * Matches only the id of the type named root_tasks, resolved from repository metadata on first
 * use; if no such type exists, it matches nothing.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TaskRootTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string> { "root_tasks" };

        public TaskRootTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
