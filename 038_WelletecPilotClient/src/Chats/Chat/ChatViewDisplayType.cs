/*
 * Flags for the parts of a chat view; Full combines both parts, so its value is 1|2 = 3.
 */
using System;

namespace Welletec.Pilot.Client.Chats.Chat
{
    [Flags]
    public enum ChatViewDisplayType
    {
        None = 0,
        ShowInfoPanel = 1,
        ShowHeader = 2,
        Full = ShowInfoPanel | ShowHeader
    }
}
