/*
 * Stores a chat-relation change. The chat named by the message is loaded, and the DChatRelation
 * payload is written against that chat's id. No follow-up messages are produced.
 */
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Обработка сообщении об изменениях связей чата на стороне сервера
    /// </summary>
    class ChatRelationServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatRelationServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.ChatRelation };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            var chat = await _storage.SelectChatAsync(message.Message.ChatId);
            var relation = message.Message.GetMessageData<DChatRelation>();

            // The id comes from the stored chat rather than from the message, so the chat must
            // exist in storage.
            await _storage.UpdateChatRelationAsync(relation, chat.Id);

            return new List<DMessage>();
        }
    }
}
