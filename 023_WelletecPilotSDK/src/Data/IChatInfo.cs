/*
 * Bundles a chat with its last message, unread count, relations and a viewer-only flag, the shape
 * IMessagesRepository loads and streams.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChatInfo
    {
        IChat Chat { get; }
        IChatMessage LastMessage { get; }
        int UnreadMessagesNumber { get; }
        List<IChatRelation> Relations { get; }
        bool IsViewerOnly { get; }
    }
}
