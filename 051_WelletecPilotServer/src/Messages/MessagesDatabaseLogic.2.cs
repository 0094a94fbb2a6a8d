/*
 * Runs message operations on behalf of the one person given at construction, against an
 * IMessageDatabase. It gathers messages the person missed, resolves chats with object access
 * checks, searches messages and stores new ones. When the person opens a public chat they are not
 * a member of but whose object they can view, they are first added as a viewer-only member through
 * a ChatMembers message sent via the supplied backend. Sending checks the creator, treats a
 * repeated id as already sent, validates, stores, attaches the replied message, moves the search
 * index forward and then tells extension handlers.
 */
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Messages
{
    public class MessagesDatabaseLogic
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessagesDatabaseLogic));
        private readonly IMessageDatabase _database;
        private readonly DPerson _person;
        private readonly string _databaseName;
        private readonly IServerExtensionManager _extensionManager;

        public MessagesDatabaseLogic(IMessageDatabase messagesDatabase, DPerson person, string databaseName, IServerExtensionManager extensionManager)
        {
            _database = messagesDatabase;
            _person = person;
            _databaseName = databaseName;
            _extensionManager = extensionManager;
        }

        /// <summary>
        /// Returns an optional reload notification, the messages to deliver, and the newest server
        /// date among all unsent messages, hidden ones included. With no unsent messages it returns
        /// no notification, an empty list and a null date. Hidden request messages always go out as
        /// not notifiable.
        /// </summary>
        public async Task<(DNotification, List<NotifiableDMessage>, DateTime?)> GetMissedMessagesAsync(int maxNotificationCount, DateTime selectFromDate, IDatabase objDatabase)
        {
            var unsentMessages = await _database.GetUnsentMessagesAsync(_person.Id, selectFromDate);

            var missedMessages = new List<NotifiableDMessage>();
            DNotification notification = null;

            if (!unsentMessages.Any())
            {
                return (notification, missedMessages, null);
            }

            var messagesList = unsentMessages
                .Where(m => !IsHiddenMessage(m.Item1))
                .ToList();
            var hiddenMessages = unsentMessages
                .Where(m => IsHiddenMessage(m.Item1))
                .ToList();
            var messagesToSend = new List<Tuple<NotifiableDMessage, DChatMember>>();
            foreach (var message in messagesList)
            {
                var currentMember = message.Item2;
                // A visible message with no member record for this person is dropped entirely.
                if (currentMember == null)
                {
                    continue;
                }

                // The notifiable flag is worked out by the member record, which may load related
                // messages for this person and look up people in the object database.
                var notifiableMessage = new NotifiableDMessage
                {
                    IsNotifiable = await currentMember.IsNotifiableAsync(message.Item1,
                        async messageId => await _database.GetMessageAsync(messageId, _person.Id), i => Task.FromResult<INPerson>(objDatabase.People[i])),
                    Message = message.Item1
                };

                messagesToSend.Add(Tuple.Create(notifiableMessage, currentMember));
            }

            var notifiableMessages = messagesToSend.Count(x => x.Item1.IsNotifiable);
            // Hidden messages are not counted here, as they were never counted as notifiable.
            // For example, 5 notifiable and 2 hidden give 5.
            var allMessagesCount = notifiableMessages;
            // Max is safe here because the empty case has already returned.
            var lastSentMessageDateTime = unsentMessages.Max(x => x.Item1.ServerDate);
            // At or above the limit, clients get a reload notification instead of the individual
            // messages. Example: limit 10 and 12 notifiable gives a notification, and the loop
            // below then adds no messages for active members.
            if (notifiableMessages >= maxNotificationCount)
            {
                notification = new DNotification
                {
                    ChangeKind = NotificationChangeKind.NotificationObjectReload,
                    SourceKind = NotificationSourceKind.MessagesObject
                };
            }

            foreach (var item in messagesToSend)
            {
                // A deleted member still receives the message that removed them. Any other message
                // for a deleted member is dropped.
                if (item.Item2.IsDeleted && IsRemovingCurrentPersonMessage(item.Item1.Message))
                {
                    missedMessages.Add(item.Item1);
                }
                else if (!item.Item2.IsDeleted && allMessagesCount < maxNotificationCount)
                {
                    missedMessages.Add(item.Item1);
                }
            }

            foreach (var hiddenMessage in hiddenMessages)
            {
                missedMessages.Add(new NotifiableDMessage { IsNotifiable = false, Message = hiddenMessage.Item1 });
            }

            return (notification, missedMessages, lastSentMessageDateTime);
        }

        private static bool IsHiddenMessage(DMessage message)
        {
            return message.Type == MessageType.PersonalChatCreateRequest
                   || message.Type == MessageType.ChatMarkAsReadRequest
                   || message.Type == MessageType.ChatMarkAsUnreadRequest;
        }

        /// <summary>
        /// True only for a ChatMembers message whose changes explicitly mark this person as
        /// deleted.
        /// </summary>
        private bool IsRemovingCurrentPersonMessage(DMessage message)
        {
            if (message.Type != MessageType.ChatMembers)
            {
                return false;
            }

            var memberData = message.GetChatMemberData();
            if (memberData.Changes.Any(x => x.IsDeleted.HasValue && x.IsDeleted.Value && x.PersonId == _person.Id))
            {
                return true;
            }

            return false;
        }

        public async Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId, IDatabase objDatabase,
            IMessagesBackendAsync backend)
        {
            // Null means the chat does not exist for this person.
            var chat = await _database.GetChatAsync(_person.Id, chatId);
            if (chat == null)
            {
                return null;
            }

            if (!chat.IsMember)
            {
                // The chat id is checked as an object id. Private chats, or public ones whose
                // object the person cannot view, return null.
                if (chat.DChatInfo.Chat.Type != ChatKind.Public || !await CanViewObjectAsync(chatId, objDatabase))
                {
                    return null;
                }

                await AddViewerAsync(chatId, chat.DChatInfo.Chat.Name, backend);
            }

            // Set after a viewer is added, so callers see the person as a member.
            chat.IsMember = true;
            return chat;
        }

        public async Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            var chat = await _database.GetPersonalChatAsync(personId, _person.Id);
            // An empty chat id means no personal chat exists between the two people.
            if (chat.Chat.Id == Guid.Empty)
            {
                return null;
            }

            // First throws if this person is not among the returned members.
            var currentMember = (await _database.GetChatMembersAsync(chat.Chat.Id, true)).First(m => m.PersonId == _person.Id);

            return new NotifiableDChatInfo
            {
                DChatInfo = chat,
                IsNotifiable = currentMember.IsNotifiable,
                IsMember = true
            };
        }

        public async Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(Guid objectId, ChatRelationType type, IDatabase objDatabase, IMessagesBackendAsync backend)
        {
            // No view access to the object gives an empty list rather than an error.
            if (!await CanViewObjectAsync(objectId, objDatabase))
            {
                return new List<NotifiableDChatInfo>();
            }

            var chats = await _database.GetRelatedChatsAsync(_person.Id, objectId, type);
            foreach (var chat in chats)
            {
                // The person joins each public chat they are not in as a viewer. Only IsViewerOnly
                // is set here; IsMember stays false.
                if (chat.DChatInfo.Chat.Type == ChatKind.Public && !chat.IsMember)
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
            {
                return false;
            }

            // Access is granted only when the calculated level includes the View flag; a missing
            // object returns false earlier.
            var accessLevel = await objDatabase.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(_person));
            return accessLevel.HasFlag(AccessLevel.View);
        }

        private async Task AddViewerAsync(Guid chatId, string chatName, IMessagesBackendAsync backend)
        {
            // The new membership has admin set, notifications off and viewer-only on. It is sent
            // as a ChatMembers message dated with the current UTC time.
            var modifier = new MessageModifierAsync(backend, _person.Id);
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

        public async Task<MessageSearchPage> SearchMessagesAsync(DMessageSearchRequest request, string? cursor)
        {
            await ValidateSearchAccessAsync(request.ChatIds);
            return _database.MessageSearch.Search(request, cursor);
        }

        /// <summary>
        /// Each requested chat is checked for read access before any search runs; an empty list
        /// performs no checks.
        /// </summary>
        private async Task ValidateSearchAccessAsync(IEnumerable<Guid> chatIds)
        {
            foreach (var chatId in chatIds)
            {
                await _database.ValidateReadAccessAsync(_person.Id, chatId);
            }
        }

        public async Task<MessageProcessResult> SendMessageAsync(INMessage message, IMessagesBackendAsync backend)
        {
            if (message.CreatorId != _person.Id)
            {
                throw new PilotServerAccessDeniedException("Access denied: Incorrect message creator.");
            }

            // Resending an id already stored for the same creator copies the stored server date
            // onto the message and returns an empty result, so nothing is stored or notified
            // twice. The same id from another creator throws.
            var existingMessage = await _database.FindMessageAsync(message.Id);
            if (existingMessage != null)
            {
                if (existingMessage.CreatorId != _person.Id)
                {
                    throw new PilotServerException("Message with the same id is already sent by another person.");
                }

                message.Dto.ServerDate = existingMessage.ServerDate;
                return new MessageProcessResult(new Dictionary<int, bool>(), new List<DMessage>());
            }

            // Validation and the initiated messages run before the message itself is stored.
            await _database.ValidateAsync(message);
            await _database.SendInitiatedMessagesAsync(message, backend);

            var result = await AddMessageAsync(message);

            await NotifyExtensionsAsync(message.Dto, result.PersonsToNotify);

            return result;
        }

        private async Task NotifyExtensionsAsync(DMessage message, Dictionary<int, bool> personsToNotify)
        {
            foreach (var extension in _extensionManager.Resolve<INotificationHandler<NotifiableDMessage>>())
            {
                foreach (var person in personsToNotify)
                {
                    // Each handler and person pair is isolated: a failure is logged and the rest
                    // still run, and sending is not failed by it.
                    try
                    {
                        await extension.HandleAsync(person.Key, new NotifiableDMessage
                        {
                            IsNotifiable = person.Value,
                            Message = message
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }

        private async Task<MessageProcessResult> AddMessageAsync(INMessage message)
        {
            var result = await _database.AddMessageAsync(message);
            await FillRelatedMessagesAsync(message);

            // The server date is expected to be filled in by the database when it stores the
            // message, and the search index is moved up to that date.
            if (!message.ServerDate.HasValue)
            {
                throw new InvalidOperationException("message.ServerDate is null");
            }
            _database.ServerSearchIndexUpdater.UpdateMessagesUpToDateAsync(message.ServerDate.Value);
            return result;
        }
        

        private async Task FillRelatedMessagesAsync(INMessage message)
        {
            // An answer must carry RelatedMessageId. The replied message, loaded for this person,
            // is appended to the answer's related messages.
            if (message.Type == MessageType.MessageAnswer)
            {
                if (!message.RelatedMessageId.HasValue)
                {
                    throw new PilotServerException("RelatedMessageId in MessageAnswer should be filled");
                }

                var replyMessage = await _database.GetMessageAsync(message.RelatedMessageId.Value, _person.Id);
                message.Dto.RelatedMessages.Add(replyMessage);
            }
        }
    }
}
