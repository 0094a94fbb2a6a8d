using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using DMessage = Welletec.Pilot.DataClasses.DMessage;
using ChatRelationType = Welletec.Pilot.DataClasses.ChatRelationType;
using INMessage = Welletec.Pilot.DataClasses.INMessage;
using NotifiableDMessage = Welletec.Pilot.DataClasses.NotifiableDMessage;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Message and chat operations carried out on behalf of one person; every lookup and access
    /// check uses that person's id.
    /// </summary>
    public class MessagesDatabaseLogic
    {
        private readonly IMessageDatabase _database;
        private readonly DPerson _person;
        private readonly string _databaseName;
        private readonly IServerExtensionManager _extensionManager;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessagesDatabaseLogic));

        public MessagesDatabaseLogic(IMessageDatabase messagesDatabase, DPerson person, string databaseName, IServerExtensionManager extensionManager)
        {
            _database = messagesDatabase;
            _person = person;
            _databaseName = databaseName;
            _extensionManager = extensionManager;
        }

        /// <summary>
        /// Returns messages not yet delivered to the person since selectFromDate. An empty unsent
        /// set gives (false, empty list, null).
        /// </summary>
        public async Task<(bool tooManyMissedMessages, List<NotifiableDMessage> missedMessages, DateTime? maxServerDate)>
            GetMissedMessagesAsync(int maxNotificationCount, DateTime selectFromDate, IDatabase objDatabase)
        {
            var unsentMessages = await _database.GetUnsentMessagesAsync(_person.Id, selectFromDate);
            var missedMessages = new List<NotifiableDMessage>();
            if (!unsentMessages.Any())
                return (false, missedMessages, null);
            var notifiableMessages = unsentMessages
                .Where(m => !IsHiddenMessage(m.Item1))
                .ToList();

            var hiddenMessages = unsentMessages
                .Where(m => IsHiddenMessage(m.Item1))
                .ToList();

            var messagesToSend = new List<Tuple<NotifiableDMessage, DChatMember>>();
            foreach (var message in notifiableMessages)
            {
                // Messages without a member record are left out of the result, but they still
                // count towards maxServerDate.
                var currentMember = message.Item2;
                if (currentMember == null)
                    continue;
                var notifiableMessage = new NotifiableDMessage
                {
                    IsNotifiable = await currentMember.IsNotifiableAsync(
                        message.Item1,
                        async messageId => await _database.GetMessageAsync(messageId, _person.Id),
                        i => Task.FromResult(objDatabase.People[i])),
                    Message = message.Item1
                };
                messagesToSend.Add(Tuple.Create(notifiableMessage, currentMember));
            }

            var toSendCount = messagesToSend.Count(x => x.Item1.IsNotifiable);
            // Example: 12 notifiable, 3 hidden and a limit of 10 give tooManyMissedMessages true
            // (12 >= 10) and messagesCount 12, so the loop below adds no messages of non-deleted
            // members. The limit test does not change inside the loop, so messages of non-deleted
            // members are added all together or not at all.
            var messagesCount = toSendCount;
            var maxServerDate = unsentMessages.Max(x => x.Item1.ServerDate);
            var tooManyMissedMessages = toSendCount >= maxNotificationCount;
            foreach (var message in messagesToSend)
            {
                // A removed member still gets the message that removes them, whatever the limit.
                // Other messages for deleted members are dropped.
                if (message.Item2.IsDeleted && IsRemovingCurrentPersonMessage(message.Item1.Message))
                {
                    missedMessages.Add(message.Item1);
                    continue;
                }
                if (!message.Item2.IsDeleted && messagesCount < maxNotificationCount)
                {
                    missedMessages.Add(message.Item1);
                }
            }
            // Hidden messages are always returned, marked not notifiable, whatever the limit.
            foreach (var message in hiddenMessages)
            {
                missedMessages.Add(new NotifiableDMessage { IsNotifiable = false, Message = message.Item1 });
            }
            return (tooManyMissedMessages, missedMessages, maxServerDate);
        }

        private static bool IsHiddenMessage(DMessage message)
        {
            return message.Type == MessageType.ReceiveProhibited || message.Type == MessageType.ReceiveRequest 
                || message.Type == MessageType.StatusDelivered;
        }

        private bool IsRemovingCurrentPersonMessage(DMessage message)
        {
            if (message.Type != MessageType.ChatMembers)
                return false;

            var data = Welletec.Pilot.Common.DMessageExtensions.GetChatMemberData(message);
            if (data.Changes.Any(x => x.IsDeleted == true && x.PersonId == _person.Id))
                return true;
            return false;
        }

        public async Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId, IDatabase objDatabase, IMessagesBackendAsync backend)
        {
            var chat = await _database.GetChatAsync(_person.Id, chatId);
            if (chat == null)
                return null;

            // A non-member may open only a system chat, and only with read access to the object
            // whose id equals the chat id. Opening it joins them as a viewer, and the result then
            // reports them as a member.
            if (chat.IsMember == false)
            {
                if (chat.DChatInfo.Chat.Type != ChatKind.ObjectRelated || !await CanViewObjectAsync(chatId, objDatabase))
                    return null;

                await AddViewerAsync(chatId, chat.DChatInfo.Chat.Name, backend);
            }
            chat.IsMember = true;
            return chat;
        }

        public async Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            var chat = await _database.GetPersonalChatAsync(personId, _person.Id);
            if (chat.Chat.Id == Guid.Empty)
                return null;
            var members = await _database.GetChatMembersAsync(chat.Chat.Id, true, false);
            // First throws if the current person is not among the returned members.
            var currentMember = members.First(m => m.PersonId == _person.Id);

            return new NotifiableDChatInfo
            {
                DChatInfo = chat,
                IsNotifiable = currentMember.IsNotifiable,
                IsMember = true,
            };
        }

        public async Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(Guid objectId, ChatRelationType type, IDatabase objDatabase, IMessagesBackendAsync backend)
        {
            // Without read access to the object, no related chat is listed and no viewer is added.
            if (!await CanViewObjectAsync(objectId, objDatabase))
                return new List<NotifiableDChatInfo>();

            var chats = await _database.GetRelatedChatsAsync(_person.Id, objectId, type);

            foreach (var chat in chats)
            {
                // Opening a related system chat joins a non-member as a viewer. IsMember stays
                // false in the returned entry.
                if (chat.DChatInfo.Chat.Type == ChatKind.ObjectRelated && !chat.IsMember)
                {
                    await AddViewerAsync(chat.DChatInfo.Chat.Id, chat.DChatInfo.Chat.Name, backend);
                    chat.DChatInfo.IsViewerOnly = true;
                }
            }

            return chats;
        }

        private async Task<bool> CanViewObjectAsync(Guid objectId, IDatabase objDatabase)
        {
            var obj = await objDatabase.CachingLayer.GetObjectAsync(objectId);
            if (obj == null)
                return false;
            var access = await objDatabase.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(_person), AccessFlags.None);
            return access.HasFlag(AccessLevel.View);
        }

        private async Task AddViewerAsync(Guid chatId, string chatName, IMessagesBackendAsync backend)
        {
            var modifier = new MessageModifierAsync(backend, _person.Id);
            // Viewers join as admins with notifications off and viewer-only set. The change is
            // sent as a ChatMembers message stamped with the current UTC time.
            modifier.NewMember(chatId, _person.Id)
                .SetIsAdmin(true)
                .SetNotifications(false)
                .SetIsViewerOnly(true);
            await modifier.SendChatMembersMessageAsync(chatName, DateTime.UtcNow);
        }

        public async Task<DMessageSearchResult> SearchMessagesAsync(Guid searchId, DMessageSearchRequest request)
        {
            await ValidateSearchAccessAsync(request.ChatIds);
            return _database.MessageSearch.Search(searchId, _person.Id, request);
        }

        public async Task<MessageSearchPage> SearchMessagesAsync(DMessageSearchRequest request, string cursor)
        {
            await ValidateSearchAccessAsync(request.ChatIds);
            return _database.MessageSearch.Search(request, cursor);
        }

        private async Task ValidateSearchAccessAsync(IEnumerable<Guid> chatIds)
        {
            // Every requested chat is checked before the search runs.
            foreach (var chatId in chatIds)
                await _database.ValidateReadAccessAsync(_person.Id, chatId);
        }

        public async Task<MessageProcessResult> SendMessageAsync(INMessage message, IMessagesBackendAsync backend)
        {
            if (message.CreatorId != this._person.Id)
                throw new PilotServerAccessDeniedException("Access denied: Incorrect message creator.");

            // A resend of an id that is already stored is accepted only from the same creator. The
            // stored server date is copied back and an empty result is returned, so nothing is
            // added again and extensions are not notified.
            var sentMessage = await _database.FindMessageAsync(message.Id);
            if (sentMessage != null)
            {
                if (sentMessage.CreatorId != _person.Id)
                    throw new PilotServerException("Message with the same id is already sent by another person.");
                message.Dto.ServerDate = sentMessage.ServerDate;
                return new MessageProcessResult(new Dictionary<int, bool>(), new List<DMessage>());
            }

            await _database.ValidateAsync(message);
            await _database.SendInitiatedMessagesAsync(message, backend);

            var result = await AddMessageAsync(message);
            await NotifyExtensionsAsync(message.Dto, result.PersonsToNotify);

            return result;
        }

        private async Task NotifyExtensionsAsync(DMessage message, Dictionary<int, bool> personsToNotify)
        {
            // A failing handler is logged and skipped. It does not stop the other handlers or
            // persons, and it does not fail the send.
            foreach (var handler in _extensionManager.Resolve<INotificationHandler<NotifiableDMessage>>())
                foreach (var person in personsToNotify)
                    try
                    {
                        await handler.HandleAsync(person.Key, new NotifiableDMessage { IsNotifiable = person.Value, Message = message });
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
        }

        private async Task<MessageProcessResult> AddMessageAsync(INMessage message)
        {
            var result = await _database.AddMessageAsync(message);
            await FillRelatedMessagesAsync(message);
            // The database add must set ServerDate. This check runs only after the message is
            // stored.
            if (!message.ServerDate.HasValue)
                throw new InvalidOperationException("message.ServerDate is null");

            if (message.Dto.Sequence != null) 
                _database.ServerSearchIndexUpdater.UpdateMessagesUpToSequenceAsync(message.Dto.Sequence.Value);

            return result;
        }

        private async Task FillRelatedMessagesAsync(INMessage message)
        {
            if (message.Type == MessageType.MessageAnswer)
            {
                // An answer must name the message it replies to; that message is then attached to
                // the DTO's related messages.
                if (!message.RelatedMessageId.HasValue)
                    throw new PilotServerException("RelatedMessageId in MessageAnswer should be filled");
                var repliedMsg = await _database.GetMessageAsync(message.RelatedMessageId.Value, _person.Id);
                message.Dto.RelatedMessages.Add(repliedMsg);
            }
        }
    }
}
