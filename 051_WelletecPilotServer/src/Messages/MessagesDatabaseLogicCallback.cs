/*
 * Serves one person's messaging requests against one database by handing the work to a
 * MessagesDatabaseLogic instance and sending the resulting notifications through a shared callback
 * pool. The constructor registers the person's callback in the pool under the database name and
 * person id, and Dispose removes it again. The callback therefore receives pool traffic only
 * between construction and disposal. Sending a message runs the logic, gives the response messages
 * to the sender's own callback, pushes the message to the persons who must be notified, and then
 * records who was reached.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.Server.Notifications;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    class MessagesDatabaseLogicCallback : IMessagesBackendAsync, IDisposable
    {
        private readonly MessagesDatabaseLogic _logic;
        private readonly IMessageDatabase _database;
        private readonly DPerson _person;
        private readonly string _databaseName;
        private readonly IMessageCallback _callback;
        private readonly IMessageCallbackPool _messageCallbackPool;

        /// <summary>
        /// Registration happens before the logic is created, so the callback is already in the pool
        /// once the constructor returns.
        /// </summary>
        public MessagesDatabaseLogicCallback(IMessageDatabase messagesDatabase, DPerson person, string databaseName, IServerExtensionManager extensionManager, IMessageCallback callback, IMessageCallbackPool messageCallbackPool)
        {
            _database = messagesDatabase;
            _person = person;
            _databaseName = databaseName;
            _callback = callback;
            _messageCallbackPool = messageCallbackPool;
            messageCallbackPool.RegisterCallback(databaseName, person.Id, _callback);
            _logic = new MessagesDatabaseLogic(messagesDatabase, person, databaseName, extensionManager);
        }

        public async Task<(bool IsLimitReached,
            List<NotifiableDMessage> Messages,
            DateTime? NextPageTime)> GetMissedMessagesAsync(int maxNotificationCount, DateTime selectFromDate, IDatabase objDatabase)
        {
            return await _logic.GetMissedMessagesAsync(maxNotificationCount, selectFromDate, objDatabase);
        }

        public Task<DMessageSearchResult> SearchMessagesAsync(
            Guid searchId,
            DMessageSearchRequest request)
        {
            return _logic.SearchMessagesAsync(searchId, request);
        }

        public Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId, IDatabase objDatabase)
        {
            // Passes itself as the backend, so the logic can call back into this instance's
            // methods.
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
            MessageProcessResult result = await _logic.SendMessageAsync(message, this);

            // The sender's own callback receives the response messages marked as not notifiable.
            _callback.NotifyMessagesCreated(result.ResponseMessages.Select(x => new NotifiableDMessage { Message = x, IsNotifiable = false }).ToList());

            // The pool returns the ids of the persons it actually reached, which can be fewer than
            // PersonsToNotify.
            List<int> notified = await _messageCallbackPool.SendMessageAsync(message.Dto, _databaseName, result.PersonsToNotify);

            // Stores the reached ids against the message id, after delivery has been attempted.
            await _database.UpdateNotifiedPersonAsync(message.Id, notified);
        }

        public async Task TypingMessageAsync(Guid chatId)
        {
            List<int> chatMembers = await _database.GetChatMembersIdsAsync(chatId);

            // A typing signal is sent to the chat's members only when the current person is one of
            // them; otherwise nothing happens.
            if (chatMembers.Contains(_person.Id))
                _messageCallbackPool.TypingMessage(_databaseName, chatId, _person.Id, chatMembers);
        }

        public Task CheckIsOnlineAsync(int personId)
        {
            // The pool call is synchronous, so the method returns an already completed task.
            _messageCallbackPool.CheckIsOnline(_databaseName, personId);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Uses the same database name, person id and callback as the registration in the
            // constructor.
            _messageCallbackPool.UnregisterCallback(_databaseName, _person.Id, _callback);
        }
    }
}
