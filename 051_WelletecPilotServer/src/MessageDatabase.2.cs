/*
 * Stores and serves chat messages for the server. Writes go through the storage pool's writer
 * callback and reads through its Reader. Adding a message runs a fresh set of processors on the
 * writer storage and records which persons the message concerns. After the writer is released, it
 * decides for each chat member whether that member should be notified. Reads that take a person
 * check that person's chat access first, then attach related messages. Marking all of a person's
 * messages as sent can also be handed to a channel task queue without waiting; Dispose closes that
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Messages;
using Welletec.Pilot.Server.Messages.Notifier;
using Welletec.Pilot.Server.Security;
using log4net;

namespace Welletec.Pilot.Server
{
    public class MessageDatabase : IMessageDatabase, IDisposable
    {
        /// <summary>
        /// Used only by the queued mark-all-as-sent path to log failures.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessageDatabase));

        private readonly IMessagesStoragePool _storagePool;
        /// <summary>
        /// Object loader passed only to MessageValidator.ValidateAsync.
        /// </summary>
        private readonly Func<Guid, Task<DObject>> _loadObj;
        /// <summary>
        /// Person loader used for member notification checks and for looking up logins when
        /// detecting mentions.
        /// </summary>
        private readonly Func<int, Task<INPerson>> _loadPersonAsync;
        private readonly IMessageSearch _messageSearch;
        /// <summary>
        /// Id of the last message whose processors finished inside AddMessageCoreAsync; it is not
        /// set when the processors throw.
        /// </summary>
        private Guid _lastWroteMessageId;
        private readonly IServerSearchIndexUpdater _indexUpdater;
        /// <summary>
        /// Receives the mark-all-as-sent work from EnqueueSetAllIsSent; Dispose closes it, and
        /// failures after that are logged at debug level instead of error.
        /// </summary>
        private readonly IChannelTaskQueue _setAllIsSentQueue = new ChannelTaskQueue();

        public MessageDatabase(IMessagesStoragePool storagePool,
            Func<Guid, Task<DObject>> loadObj,
            Func<int, Task<INPerson>> loadPersonAsync,
            IServerSearchIndexUpdater indexUpdater,
            IMessageSearch messageSearch)
        {
            _storagePool = storagePool;
            _loadObj = loadObj;
            _loadPersonAsync = loadPersonAsync;
            _indexUpdater = indexUpdater;
            _messageSearch = messageSearch;
        }

        public IMessagesStoragePool StoragePool => _storagePool;

        public IServerSearchIndexUpdater ServerSearchIndexUpdater => _indexUpdater;

        public Guid LastWroteMessageId => _lastWroteMessageId;

        public IMessageSearch MessageSearch => _messageSearch;

        /// <summary>
        /// Lazy sequence: every enumeration creates new processor instances bound to the given
        /// storage, so each added message gets its own set tied to the writer.
        /// </summary>
        private IEnumerable<IMessageProcessor> GetProcessors(IMessageStorage storage)
        {
            yield return new ChatCreationServerProcessor(storage);
            yield return new ChatMergeProcessor(storage);
            yield return new NewMessageServerProcessor(storage);
            yield return new ChatChangedServerProcessor(storage);
            yield return new MessageReadServerProcessor(storage);
            yield return new ChatMembersServerProcessor(storage);
            yield return new ChatRelationServerProcessor(storage);
            yield return new TextMessagesServerProcessor(storage);
        }

        /// <summary>
        /// Validation runs before the writer is taken. The processors and the per-person records
        /// are written inside one UseWriterAsync call. FillNotifiableAsync runs after it and
        /// mutates the same dictionary that the returned result exposes as PersonsToNotify.
        /// </summary>
        public async Task<MessageProcessResult> AddMessageAsync(INMessage message)
        {
            MessageInputValidator.Validate(message);

            var (result, chatMembers) = await _storagePool.UseWriterAsync(async writer =>
            {
                return await AddMessageCoreAsync(writer, message);
            });
            // For read receipts chatMembers is empty, so nothing changes here. Removed members
            // added for ChatChanged are not in the member list (deleted members are excluded), so
            // they keep true.
            await FillNotifiableAsync(result.PersonsToNotify, chatMembers, message);            
            return result;
        }

        /// <summary>
        /// Overwrites each member's flag with the result of IsNotifiableAsync. The callback loads a
        /// related message as that member, so GetMessageAsync's access check and related-message
        /// filling apply to it.
        /// </summary>
        private async Task FillNotifiableAsync(Dictionary<int, bool> personsToNotify, List<DChatMember> chatMembers, INMessage message)
        {
            foreach (var chatMember in chatMembers)
            {
                bool notifiableMember = await chatMember.IsNotifiableAsync(
                    message,
                    async messageId =>
                    {
                        var relatedMessage = await GetMessageAsync(messageId, chatMember.PersonId);
                        // The message being added is already stored, so the loaded message's
                        // related list may contain it; it is removed before the member check sees
                        // the list.
                        relatedMessage.RelatedMessages.RemoveAll(x => x.Id == message.Id);
                        return relatedMessage;
                    },
                    i => _loadPersonAsync(i)
                );
                personsToNotify[chatMember.PersonId] = notifiableMember;
            }
        }
        
        /// <summary>
        /// Runs on the writer storage and returns the notification map, with every flag false
        /// except those of removed members, plus the members loaded for it. That member list stays
        /// empty for MessageRead.
        /// </summary>
        private async Task<(MessageProcessResult, List<DChatMember>)> AddMessageCoreAsync(IMessageStorage storage, INMessage message)
        {
            List<DMessage> responseMessages = new List<DMessage>();
            var messagesUpdater = new DatabaseMessagesUpdater(GetProcessors(storage));

            // The chat is loaded as seen by the message's creator, and its DChatInfo is what the
            // processors receive.
            var notifiableChatInfo = await storage.LoadChatAsync(message.ChatId, message.CreatorId);

            NotifiableDMessage notifiableMessage = new NotifiableDMessage { Message = message.Dto};
            var messages = await messagesUpdater.AddMessageAsync(notifiableMessage, notifiableChatInfo.DChatInfo);
            responseMessages.AddRange(messages);
            var chatMembers = new List<DChatMember>();
            // Recorded only after the processors have accepted the message.
            _lastWroteMessageId = message.Id;

            var personsToNotify = new Dictionary<int, bool>();
            DMessage parentMessage;
            if (message.Type != MessageType.MessageRead)
            {
                // Viewers are included and deleted members are not; every member starts as not
                // notified, and FillNotifiableAsync sets the real flags later.
                chatMembers = await storage.GetChatMembersAsync(message.ChatId, DateTime.MinValue, withDeleted: false, withViewers: true);
                foreach (var person in chatMembers)
                {
                    personsToNotify[person.PersonId] = false;
                }
            }
            else // ReadMessage
            {
                // A read receipt concerns only the author of the message that was read. Example:
                // person 7 reads a message by person 3, so the map becomes {3: false}.
                if (!message.RelatedMessageId.HasValue)
                    throw new PilotServerException("Read message mast have related message");
                parentMessage = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                personsToNotify = new Dictionary<int, bool> { { parentMessage.CreatorId, false } };
            }

            // Members removed by this change are added with true. Dictionary.Add throws if a
            // removed id is already a key.
            if (message.Type == MessageType.ChatChanged)
            {
                var chatMembersData = message.GetChatMemberData();
                var removedMembers = GetRemovedMembers(chatMembersData);
                foreach (var personId in removedMembers)
                {
                    personsToNotify.Add(personId, true);
                }
            }
           
            // The map still holds the creator, but no per-person record is written for them.
            // Example: members {3, 5, 7} and creator 5 give personIds [3, 7].
            var personIds = personsToNotify
                .Keys
                .Where(x => x != message.CreatorId)
                .ToList();
            if (personIds.Count > 0)
            {
                // Only Text and EditedText are stored as text, and mentions are looked for only
                // among the recipients, never the creator.
                bool isText = message.Type == MessageType.Text || message.Type == MessageType.EditedText;
                var mentionedPersonIds = isText
                    ? await GetMentionedPersonIdsAsync(message, personIds)
                    : new List<int>();
                // ServerDate must already be set; .Value throws InvalidOperationException when it
                // is null.
                await storage.AddMessagePersonsAsync(message.Id, personIds, message.ChatId, isText, message.ServerDate.Value, mentionedPersonIds);
            }

            // For UpdatedText, the update itself was recorded above as non-text with no mentions.
            // Mentions are then recomputed from its text and written to the records of the message
            // it updates.
            if (personIds.Count > 0 && message.Type == MessageType.UpdatedText && message.RelatedMessageId.HasValue)
            {
                var mentionedPersonIds = await GetMentionedPersonIdsAsync(message, personIds);
                await storage.SetMessagePersonsMentionAsync(message.RelatedMessageId.Value, mentionedPersonIds);
            }

            return (new MessageProcessResult(personsToNotify, responseMessages), chatMembers);
        }

        /// <summary>
        /// Returns an empty list without loading anyone when there is no data, no text, or no '@'
        /// in the text. Otherwise it loads each person in turn, skips ids that load as null, and
        /// keeps those whose login MessageMentions finds in the message.
        /// </summary>
        private async Task<List<int>> GetMentionedPersonIdsAsync(INMessage message, IEnumerable<int> personIds)
        {
            var mentioned = new List<int>();
            var text = message.Data == null ? null : message.GetMessageData<DTextMessageData>()?.Text;
            if (text == null || text.IndexOf('@') < 0)
            {
                return mentioned;
            }

            foreach (var personId in personIds)
            {
                var person = await _loadPersonAsync.Invoke(personId);
                if (person != null && MessageMentions.IsPersonMentioned(message, person.Login))
                {
                    mentioned.Add(personId);
                }
            }
            return mentioned;
        }

        /// <summary>
        /// Получает пользователей которых убрали из чата при изменении
        /// </summary>
        private IEnumerable<int> GetRemovedMembers(DChatMembersData chatMembersData)
        {            
            // IsDeleted being null means the change does not touch membership; only an explicit
            // true yields the person id, while false (re-added) is skipped.
            foreach (var change in chatMembersData.Changes)
            {
                if (change.IsDeleted.HasValue)
                {
                    if (change.IsDeleted.GetValueOrDefault())
                    {
                        yield return change.PersonId;
                    }
                }
            }
        }

        /// <summary>
        /// The ids are materialized once; an empty list returns without taking the writer at all.
        /// </summary>
        public async Task UpdateNotifiedPersonAsync(Guid messageId, IEnumerable<int> notifiedPersons)
        {
            var personIds = notifiedPersons.ToList();
            if (personIds.Count == 0)
            {                
                return;
            }
            await _storagePool.UseWriterAsync(async writer =>
            {
                await writer.SetMessagePersonsSentAsync(messageId, personIds);
            });            
        }

        /// <summary>
        /// Reads straight from the Reader; unlike the message getters below, no
        /// ValidateReadAccessAsync call is made here.
        /// </summary>
        public Task<List<NotifiableDChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, 
            DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return _storagePool.Reader.LoadChatsAsync(personId, fromDateTimeServer,toDateTimeServer, topN, skipObjectRelated);
        }

        public Task<NotifiableDChatInfo> GetChatAsync(int personId, Guid chatId)
        {
            return _storagePool.Reader.LoadChatAsync(chatId, personId);
        }

        public Task<DChatInfo> GetPersonalChatAsync(int personId, int currentPersonId)
        {
            return _storagePool.Reader.LoadPersonalChatAsync(personId, currentPersonId);
        }

        public Task<int> GetMessagesNumberAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null)
        {
            return _storagePool.Reader.GetMessagesCountAsync(chatId, dateFromUtc, dateToUtc, personId, type);
        }

        /// <summary>
        /// Access is checked before reading. Each returned message then gets its related messages
        /// appended, costing one or more further reads per message, awaited one at a time.
        /// </summary>
        public async Task<List<DMessage>> GetMessagesAsync(int personId, Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true)
        {
            await ValidateReadAccessAsync(personId, chatId);

            var messages = await _storagePool.Reader.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxCount, descendingOrder);
            foreach (var dMessage in messages)
            {
                var relatedMessages = await GetRelatedMessagesAsync(dMessage, personId);
                dMessage.RelatedMessages.AddRange(relatedMessages);
            }
            return messages;
        }

        public async Task<DMessage> GetChatCreationMessageAsync(Guid chatId, int personId)
        {
            await ValidateReadAccessAsync(personId, chatId);
            return await _storagePool.Reader.GetChatCreationMessageAsync(chatId);
        }

        /// <summary>
        /// No access check; returns member ids only.
        /// </summary>
        public async Task<List<int>> GetChatMembersIdsAsync(Guid chatId)
        {
            return await _storagePool.Reader.GetChatMembersAsync(chatId);
        }

        public async Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, bool withDeleted = false, bool withViewers = false)
        {
            return await _storagePool.Reader.GetChatMembersAsync(chatId, DateTime.MinValue, withDeleted, withViewers);
        }

        public async Task<List<DChatMember>> GetChatMembersAsync(int personId, Guid chatId, DateTime fromDateUtc)
        {
            await ValidateReadAccessAsync(personId, chatId);
            return await _storagePool.Reader.GetChatMembersAsync(chatId, fromDateUtc, false, false);
        }

        public Task<List<(DMessage, DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
        {
            return _storagePool.Reader.GetUnsentMessagesAsync(personId, fromDate);
        }

        public async Task SetIsSentAsync(Guid messageId, int personId)
        {
            await _storagePool.UseWriterAsync(async writer =>
            {
                await writer.SetMessagePersonSentAsync(messageId, personId);
            });
        }

        public Task ValidateAsync(INMessage message)
        {
            return MessageValidator.ValidateAsync(message, _storagePool.Reader, _loadObj);
        }

        /// <summary>
        /// Collects the updates stored against this message. For EditedText it also adds the edited
        /// original through GetMessageAsync, which checks access again and attaches that message's
        /// own related messages. RelatedMessageId must be set, or .Value throws.
        /// </summary>
        private async Task<List<DMessage>> GetRelatedMessagesAsync(DMessage message, int personId)
        {
            var messages = new List<DMessage>();
            var relatedUpdates = await _storagePool.Reader.GetRelatedMessagesAsync(message.Id);
            messages.AddRange(relatedUpdates);

            if (message.Type == MessageType.EditedText)
            {
                var relatedMessage = await GetMessageAsync(message.RelatedMessageId!.Value, personId);
                messages.Add(relatedMessage);
            }

            return messages;
        }

        /// <summary>
        /// Записывает в БД признак отправки для всех сообщений для данного пользователя до указанного времени
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public async Task SetAllIsSentAsync(int personId, DateTime toDate)
        {
            // Direct, awaited variant; the queued variant below calls this same method.
            await _storagePool.UseWriterAsync(async writer =>
            {
                await writer.SetAllIsSentAsync(personId, toDate);
            });
        }

        /// <summary>
        /// Returns at once; the discarded task handles its own exceptions in
        /// EnqueueSetAllIsSentAsync, so callers never see a failure.
        /// </summary>
        public void EnqueueSetAllIsSent(int personId, DateTime toDate)
        {
            _ = EnqueueSetAllIsSentAsync(personId, toDate);
        }

        private async Task EnqueueSetAllIsSentAsync(int personId, DateTime toDate)
        {            
            try
            {
                // The delegate ignores the token the queue passes it, and no cancellation is
                // requested on enqueue.
                await _setAllIsSentQueue.EnqueueAsync(_ => SetAllIsSentAsync(personId, toDate), CancellationToken.None);
            }
            catch (Exception ex) when (_setAllIsSentQueue.IsClosed)
            {
                // The filter chooses the branch: when the queue reports closed, the failure is
                // logged at debug level; any other exception goes to the error branch below.
                Logger.Debug($"Messages are not marked as sent: the message database is disposed. PersonId: {personId}, ToDate: {toDate:O}.", ex);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to mark messages as sent. PersonId: {personId}, ToDate: {toDate:O}.", ex);
            }
        }

        public async Task<DMessage> GetLastUnreadMessageAsync(Guid chatId, int personId)
        {
            return await _storagePool.Reader.GetLastUnreadMessageAsync(chatId, personId);
        }

        public async Task<List<DMessage>> GetMessagesWithAttachmentsAsync(int personId, Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, bool descendingOrder = true)
        {
            await ValidateReadAccessAsync(personId, chatId);
            return await _storagePool.Reader.GetMessagesWithAttachmentsAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize, descendingOrder);
        }

        public async Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            return await _storagePool.Reader.GetRelatedChatsAsync(personId, objectId, type);
        }

        /// <summary>
        /// Only Text and EditedText messages can trigger the unmute step; every other type returns
        /// before the chat is loaded.
        /// </summary>
        public async Task SendInitiatedMessagesAsync(INMessage message, IMessagesBackendAsync backend)
        {
            if (message.Type != MessageType.Text && message.Type != MessageType.EditedText)
                return;

            var chat = await _storagePool.Reader.SelectChatAsync(message.ChatId);

            await SendUnmuteOnFirstMessageAsync(message, backend, chat);
        }

        public async Task<DMessage> SelectThirdPartyMessageAsync(string thirdPartyInfo, int personId)
        {
            // Guid.Empty from storage means no message matches, and null is returned.
            var messageId = await _storagePool.Reader.SelectThirdPartyMessageAsync(thirdPartyInfo);
            if (messageId == Guid.Empty)
            {
                return null;
            }
            var message = await _storagePool.Reader.LoadMessageAsync(messageId);

            // Access is checked against the chat of the loaded message, so the chat must be known
            // before checking.
            await ValidateReadAccessAsync(personId, message.ChatId);

            var relatedMessages = await GetRelatedMessagesAsync(message, personId);
            message.RelatedMessages.AddRange(relatedMessages);

            return message;
        }

        public Task<DMessage> FindMessageAsync(Guid messageId)
        {
            // Loads by id without an access check and without attaching related messages.
            return _storagePool.Reader.LoadMessageAsync(messageId);
        }

        public async Task<DMessage> GetMessageAsync(Guid messageId, int personId)
        {
            var message = await _storagePool.Reader.LoadMessageAsync(messageId);

            // A missing message fails as not found before any access check runs.
            if (message == null)
                throw new PilotServerNotFoundException($"Message {messageId} not found.");

            await ValidateReadAccessAsync(personId, message.ChatId);

            var relatedMessages = await GetRelatedMessagesAsync(message, personId);
            message.RelatedMessages.AddRange(relatedMessages);

            return message;
        }

        public Task ValidateReadAccessAsync(int personId, Guid chatId)
        {
            // Both storage queries are passed as delegates, so which of them actually run is
            // decided by MessageValidator.
            return MessageValidator.ValidateReadAccessAsync(chatId, () => _storagePool.Reader.CheckIfUserInChatAsync(personId, chatId), () => _storagePool.Reader.SelectChatAsync(chatId), personId);
        }

        /// <summary>
        /// Acts only in system chats and only when the author is not already a notifiable member. A
        /// viewer-only author always gets the members message. A non-member, or a full member with
        /// notifications off, gets it only when the count query finds no Text message by them in
        /// the chat up to now.
        /// </summary>
        private async Task SendUnmuteOnFirstMessageAsync(INMessage message, IMessagesBackendAsync backend, DChat chat)
        {
            if (chat.Type != ChatKind.System)
                return;

            var chatMember = await _storagePool.Reader.GetChatMemberAsync(chat.Id, message.CreatorId);
            if (chatMember != null && chatMember.IsNotifiable)
                return;

            var isViewer = false;
            if (chatMember != null)
                isViewer = chatMember.IsViewerOnly;

            //чтобы только один раз отправить, т.к. не всегда возможно определить, что это отправка с клиента
            if (isViewer ||
                await _storagePool.Reader.GetMessagesCountAsync(message.ChatId, DateTime.MinValue, DateTime.UtcNow, message.CreatorId, MessageType.Text) == 0)
            {
                // The modifier acts under the creator's id and sends through the caller's backend,
                // not through this database.
                var modifier = new MessageModifierAsync(backend, message.CreatorId);
                // The author is made a notifiable, full member in one chat-members message,
                // sent under the author's own id.
                modifier.EditMember(chat.Id, message.CreatorId).SetNotifications(true).SetIsViewerOnly(false);

                // The chat name and the current UTC time go with the members message.
                await modifier.SendChatMembersMessageAsync(chat.Name, DateTime.UtcNow);
            }            
        }

        public void Dispose()
        {
            // Starts closing the queue without waiting and drops the resulting task; later enqueue
            // failures while it reports closed are logged at debug level.
            _setAllIsSentQueue.DisposeAsync().AsTask();
        }
    }
}
