/*
 * Matches only the Chat_message_type type, and its constructor passes both the context and a
 * thread dispatcher on to the base filter.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class TaskMessagesTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Chat_message_type",
        };

        public TaskMessagesTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
