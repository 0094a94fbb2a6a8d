/*
 * Handles Base messages posted to a meta chat whose members are all marked deleted. It redirects
 * the message to the personal chat between the sender and a former member by rewriting its ChatId
 * in place, and it returns no new messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    class ChatMergeProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatMergeProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.Base };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var chat = await _storage.SelectChatAsync(message.Message.ChatId);
            if (chat.Type == ChatKind.meta)
            {
                var members = await _storage.GetChatMembersAsync(chat.Id, isWithDeleted: true);
                // All is also true for an empty member list, but then there is no other member,
                // and the ChatId is left unchanged.
                if (members.All(x => x.IsDeleted))
                {
                    // Only the first member other than the sender is used.
                    var existMember = members.FirstOrDefault(x => x.PersonId != message.Message.CreatorId);
                    if (existMember != null)
                    {
                        var existChat = await _storage.LoadPersonalChatAsync(existMember.PersonId, message.Message.CreatorId );
                        message.Message.ChatId = existChat.Chat.Id;
                    }
                }
            }

            return new List<DMessage>();

        }
    }
}
