using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tools
{
    class ObjectChatCreator
    {
        private readonly IProjectionsRepository _repository;

        public ObjectChatCreator(IProjectionsRepository repository) { _repository = repository; }

        /// <summary>
        /// Creates the chat, adds its members, then links it to the object; members are sent as one
        /// message after all are built.
        /// </summary>
        public INChatInfo CreateChat(Guid objectId, Guid chatId, string chatName, string chatDescription, IEnumerable<INChatMember> members, ChatKind chatKind)
        {
            var modifier = _repository.NewMessageModifier();
            var createdChat = modifier.SendCreateChatMessage(chatId, chatName, chatDescription, chatKind);
            foreach (var member in members)
            {
                IMemberChangeBuilder b = modifier.NewMember(createdChat.Chat.Id, member.PersonId);
                if (member.IsAdmin)
                {
                    b.SetIsAdmin(isAdmin: true);
                }
            }

            modifier.SendChatMembersMessage(createdChat.Chat.Name);
            // System chats are created without a relation to the object.
            if (chatKind != ChatKind.System)
            {
                modifier.SendAddRelationMessages(createdChat.Chat.Id, new[] { objectId }, ChatRelationType.Object);
            }

            return createdChat;
        }
    }
}
