/*
 * Matches only the Chat_type type. The context constructor clears its cache when the context
 * initializes, while the repository constructor stays bound to the given repository.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class TaskChatTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Chat_type",
        };

        public TaskChatTypeFilter(IContext context) : base(context)
        {
        }

        public TaskChatTypeFilter(IProjectionsRepository repository) : base(repository)
        {
        }
    }
}
