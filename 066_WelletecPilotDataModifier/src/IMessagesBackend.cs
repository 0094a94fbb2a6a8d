/*
 * Low-level messaging calls: send a message, load a chat's members into an IResultListener rather
 * than returning them, signal typing in a chat and check a person's online state.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.DataClasses;

    public interface IMessagesBackend
    {
        void SendMessage(INMessage message);

        void LoadChatMembers(Guid chatId, IResultListener<INChatMember> chatMembersListener);

        void TypingMessage(Guid chatId);

        void CheckIsOnline(int personId);
    }
}
