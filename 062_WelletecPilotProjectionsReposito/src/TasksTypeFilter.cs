/*
 * Has an empty name list, so once the repository is initialized its Matches returns false for
 * every type id.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TasksTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>();

        public TasksTypeFilter(IProjectionsRepository repository, IContextThreadDispatcher dispatcher) : base(repository, dispatcher)
        {
        }
    }
}
