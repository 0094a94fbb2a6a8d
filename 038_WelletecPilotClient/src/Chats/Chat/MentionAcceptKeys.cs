/*
 * Flags for keys that accept a mention; for example, Enter|Tab equals 3.
 */
using System;

namespace Welletec.Pilot.Client.Chats.Chat
{
    [Flags]
    public enum MentionAcceptKeys
    {
        None = 0,
        Enter = 1 << 0,
        Tab = 1 << 1,
        Space = 1 << 2,
    }
}
