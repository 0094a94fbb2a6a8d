/*
 * Handles ChatRelation messages by reading the DChatRelation payload and storing it through
 * UpdateChatRelationAsync under the id of the message's chat; nothing is returned for further
 * sending.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatRelationServerProcessor : MessageProcessor
    {
        private readonly IMessageStorage _storage;

        public ChatRelationServerProcessor(IMessageStorage storage)
        {
            _storage = storage;
        }

        public override IEnumerable<MessageType> ProcessingMessageTypes => new[] { MessageType.ChatRelation };

        protected override async Task<List<DMessage>> ProcessInternalAsync(NotifiableDMessage message)
        {
            // The chat is read from storage, so the id used is the stored chat's id.
            var chat = await _storage.SelectChatAsync(message.Message.ChatId);
            var relations = message.Message.GetMessageData<DChatRelation>();

            await _storage.UpdateChatRelationAsync(relations, chat.Id);

            return new List<DMessage>();
        }
    }
}
