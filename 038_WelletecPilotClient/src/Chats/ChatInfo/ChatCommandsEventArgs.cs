using System;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    /// <summary>
    /// What the current person may do with the chat now: rename it, leave it, and whether its
    /// notifications are on.
    /// </summary>
    public class ChatCommandsEventArgs : EventArgs
    {
        public ChatCommandsEventArgs(bool canRenameChat, bool canLeaveChat, bool isNotifiable)
        {
            CanRenameChat = canRenameChat;
            CanLeaveChat = canLeaveChat;
            IsNotifiable = isNotifiable;
        }

        public bool CanRenameChat { get; }
        public bool CanLeaveChat { get; }
        public bool IsNotifiable { get; }
    }
}
