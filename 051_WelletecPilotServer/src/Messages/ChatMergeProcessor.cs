/*
 * Redirects a text message sent to a group chat whose members are all deleted into the personal
 * chat between the sender and another member. The message's ChatId is changed in place and no new
 * messages are produced.
 */
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    class ChatMergeProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatMergeProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.TextMessage };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage  message)
        {
            var chat = await _storage.SelectChatAsync(message.Message.ChatId);
            if (chat.Type == ChatKind.Group)
            {
                var members = await _storage.GetChatMembersAsync(chat.Id, System.DateTime.MinValue, true, false);
                // An empty member list also passes All; FirstOrDefault then yields null and the
                // message keeps its chat. Otherwise the first member other than the sender selects
                // the personal chat.
                if (members.All(x => x.IsDeleted))
                {
                    var person = members.FirstOrDefault(x => x.PersonId != message.Message.CreatorId);
                    if (person != null)
                    {
                        var duplicatedChat = await _storage.LoadPersonalChatAsync(person.PersonId, message.Message.CreatorId);
                        message.Message.ChatId = duplicatedChat.Chat.Id;
                    }
                }
            }
            return new List<DMessage>();
        }
    }
}
