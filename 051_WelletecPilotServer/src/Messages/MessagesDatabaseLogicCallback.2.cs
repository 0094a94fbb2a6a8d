/*
 * Exposes MessagesDatabaseLogic as IMessagesBackendAsync for one connected person. Construction
 * registers the person's callback in the shared callback pool and Dispose removes it, so the pool
 * can reach this client only while the object is alive. Chat lookups pass this object as the
 * backend that the logic uses when it adds the person as a viewer. Sending hands the sender the
 * response messages, fans the message out through the pool and records who received it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.Server.Notifications;

namespace Welletec.Pilot.Server.Messages
{
    internal class MessagesDatabaseLogicCallback : IMessagesBackendAsync, IDisposable
    {
        private readonly MessagesDatabaseLogic _logic;
        private readonly IMessageDatabase _database;
        private readonly DPerson _person;
        private readonly string _databaseName;
        private readonly Welletec.Pilot.Server.Api.Contracts.IMessageCallback _callback;
        private readonly IMessageCallbackPool _messageCallbackPool;

        public MessagesDatabaseLogicCallback(IMessageDatabase messagesDatabase, DPerson person, string databaseName, IServerExtensionManager extensionManager, Api.Contracts.IMessageCallback callback, IMessageCallbackPool messageCallbackPool)
        {
            _database = messagesDatabase;
            _person = person;
            _databaseName = databaseName;
            _callback = callback;
            _messageCallbackPool = messageCallbackPool;

            messageCallbackPool.RegisterCallback(databaseName, person.Id, _callback);
            _logic = new MessagesDatabaseLogic(messagesDatabase, person, databaseName, extensionManager);
        }

        public async Task<(DNotification, List<NotifiableDMessage>, DateTime?)> GetMissedMessagesAsync(int maxNotificationCount, DateTime selectFromDate, IDatabase objDatabase)
        {
            return await _logic.GetMissedMessagesAsync(maxNotificationCount, selectFromDate, objDatabase);
        }

        public Task<DMessageSearchResult> SearchMessagesAsync(Guid searchId, DMessageSearchRequest request)
        {
            return _logic.SearchMessagesAsync(searchId, request);
        }

        public Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId, IDatabase objDatabase)
        {
            return _logic.GetNotifiableChatAsync(chatId, objDatabase, this);
        }

        public Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            return _logic.GetNotifiablePersonalChatAsync(personId);
        }

        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(Guid objectId, ChatRelationType type, IDatabase objDatabase)
        {
            return _logic.GetRelatedChatsAsync(objectId, type, objDatabase, this);
        }

        public async Task SendMessageAsync(INMessage message)
        {
            var result =  await _logic.SendMessageAsync(message, this);
            // The sender's own callback gets the response messages, all flagged as not notifiable.
            _callback.NotifyMessagesCreated(result.ResponseMessages.Select(x => new NotifiableDMessage {Message = x, IsNotifiable = false }).ToList());
            // The pool delivers the message to the persons the logic selected. The ids it reports
            // as reached are then stored against the message.
            var notifiedIds = await _messageCallbackPool.SendMessageAsync(message.Dto, _databaseName, result.PersonsToNotify);

            await _database.UpdateNotifiedPersonAsync(message.Id, notifiedIds);
        }

        public async Task TypingMessageAsync(Guid chatId)
        {
            var chatMembers = await _database.GetChatMembersIdsAsync(chatId);
            // Typing events are forwarded only when the sender belongs to the chat; otherwise the
            // call does nothing.
            if (chatMembers.Contains(_person.Id))
            {
                _messageCallbackPool.TypingMessage(_databaseName, chatId, _person.Id, chatMembers);
            }
        }

        /// <summary>
        /// Work is handed to the pool synchronously, so an already completed task is returned.
        /// </summary>
        public Task CheckIsOnlineAsync(int personId)
        {
            _messageCallbackPool.CheckIsOnline(_databaseName, personId);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _messageCallbackPool.UnregisterCallback(_databaseName, _person.Id, _callback);
        }

    }
}
