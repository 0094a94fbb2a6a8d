/*
 * Matches only the root_tasks type, resolved through the context's repository and reset when the
 * context initializes.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class TaskRootTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "root_tasks",
        };

        public TaskRootTypeFilter(IContext context) : base(context)
        {
        }
    }
}
