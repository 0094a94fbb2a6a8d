/*
 * Matches only the ids of the two listed task template type names. TypeFilterBase resolves them
 * from repository metadata on first use, and names missing from the metadata are skipped.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TaskTemplatesTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5",
            "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"
        };

        public TaskTemplatesTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
