/*
 * Fluent helper that stages member additions and removals for one chat through a message modifier
 * and sends them as a single chat-members message.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    /// <summary>
    /// Утилита для модификации состава участников задач
    /// </summary>
    /// <remarks>
    /// N.B. Модификация происходит за один вызов метода Apply()!
    /// </remarks>
    class MembersModifier
    {
        private readonly INChat _chat;
        private readonly IMessageModifier _messageModifier;

        public MembersModifier(INChat chat, IMessageModifier messageModifier)
        {
            _chat = chat;
            _messageModifier = messageModifier;
        }

        public MembersModifier AddMember(int personId)
        {
            // New members are always created with admin rights.
            _messageModifier.NewMember(_chat.Id, personId)
                .SetIsAdmin(true);

            return this;
        }

        public MembersModifier DeleteMember(int personId)
        {
            // Removal edits the existing member and flags it as deleted rather than dropping it.
            _messageModifier.EditMember(_chat.Id, personId)
                .SetIsDeleted(true);

            return this;
        }

        public void Apply()
        {
            // The members message is sent under the chat's name.
            _messageModifier.SendChatMembersMessage(_chat.Name);
        }
    }
}
