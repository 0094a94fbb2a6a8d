/*
 * Chat summary combining the chat, its last message, unread message and mention counts, relations
 * and a viewer-only flag.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INChatInfo : IProvideDto<DChatInfo>
    {
        INChat Chat { get; }

        INMessage LastMessage { get; }

        int UnreadMessagesNumber { get; }

        int UnreadMentionsNumber { get; }

        List<DChatRelation> Relations { get; }

        bool IsViewerOnly { get; }
    }
}
