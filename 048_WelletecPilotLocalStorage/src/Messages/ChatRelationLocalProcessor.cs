/*
 * Stores a ChatRelation message's DChatRelation against the chat the message resolves to. It then
 * appends the same relation to that chat info's Relations and saves the info, so the relation
 * lives both in its own record and in the chat info. Nothing is returned for further processing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    class ChatRelationLocalProcessor : MessageLocalProcessor
    {
        public ChatRelationLocalProcessor(
            IMessageStorage storage,
            int personId)
            : base(storage, personId)
        {
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[]
        {
            MessageType.ChatRelation
        };

        protected override Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage m)
        {
            var message = m.Message;
            var chatInfo = GetChatInfo(message);
            var relation = message.GetMessageData<DChatRelation>();
            _storage.UpdateChatRelation(relation, chatInfo.Chat.Id);
            chatInfo.Relations.Add(relation);
            _storage.UpdateChatInfo(chatInfo, false);
            return Task.FromResult(new List<DMessage>());
        }
    }
}
