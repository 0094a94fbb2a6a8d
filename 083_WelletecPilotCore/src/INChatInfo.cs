/*
 * Bundles a chat with its last message, its unread message count and a mutable list of relations.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INChatInfo : IProvideDto<DChatInfo>
    {
        INChat Chat { get; }
        INMessage LastMessage { get; }
        int UnreadMessagesNumber { get; }
        List<DChatRelation> Relations { get; }
    }
}
