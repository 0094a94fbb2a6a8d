/*
 * Stores incoming chat messages in a pooled message storage and reads them back with per-person
 * access checks. A write goes through AddMessageAsync: input validation, then a storage writer,
 * then the processors from GetProcessors run by a DatabaseMessagesUpdater, then recipient rows and
 * mentions stored per person. After the writer callback returns, each member's notification flag
 * is filled in. Reads use the pool's shared reader; the per-person reads call
 * ValidateReadAccessAsync first and then attach related messages. The one field the class
 * reassigns is _lastWroteMessageId, and a task queue runs the background "all sent" updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using Welletec.Pilot.Server.Core;
using log4net;
using Welletec.Pilot.Server.Messages;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server
{
    public class MessageDatabase : IMessageDatabase, IDisposable
    {
        private readonly IMessagesStoragePool _storagePool;
        /// <summary>
        /// Object loader handed to MessageValidator.ValidateAsync when a message's content is
        /// checked.
        /// </summary>
        private readonly Func<Guid, Task<DObject>> _loadObj;
        /// <summary>
        /// Person loader used for mention lookups by login and for each member's notifiability
        /// check.
        /// </summary>
        private readonly Func<int, Task<INPerson>> _loadPersonAsync;
        private readonly IMessageSearch _messageSearch;
        /// <summary>
        /// Set inside the writer callback of AddMessageCoreAsync once the processors have run,
        /// before the recipient rows are stored.
        /// </summary>
        private Guid _lastWroteMessageId;
        private readonly IServerSearchIndexUpdater _indexUpdater;
        /// <summary>
        /// Queue that EnqueueSetAllIsSentAsync pushes SetAllIsSentAsync jobs into; Dispose starts
        /// its disposal.
        /// </summary>
        private readonly IChannelTaskQueue _setAllIsSentQueue = new ChannelTaskQueue();

        public MessageDatabase(
            IMessagesStoragePool storagePool, 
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
        /// Builds fresh processor instances bound to the given storage, created lazily as
        /// DatabaseMessagesUpdater enumerates them, in the order listed.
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
        /// Validates the input, writes the message under a pool writer, then computes notification
        /// flags once the writer callback has returned, and returns the processors' response
        /// messages together with those flags.
        /// </summary>
        public async Task<MessageProcessResult> AddMessageAsync(INMessage message)
        {
            MessageInputValidator.Validate(message);
            MessageProcessResult result;
            List<DChatMember> chatMembers;
            // Message types in MessageTypeHelper.IndexingTypes are written under the pool's
            // exclusive writer; every other type uses the regular writer.
            if (MessageTypeHelper.IndexingTypes.Contains(message.Type))
            {
                (result, chatMembers) = await _storagePool.UseExclusiveWriterAsync((writer) => AddMessageCoreAsync(writer, message));
            }
            else
            {
                (result, chatMembers) = await _storagePool.UseWriterAsync((writer) => AddMessageCoreAsync(writer, message));
            }
            // Overwrites the false placeholders set in AddMessageCoreAsync for each chat member.
            // For MessageRead the member list is empty, so the related message's creator keeps
            // false.
            await FillNotifiableAsync(result.PersonsToNotify, chatMembers, message);
            
            return result;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessageDatabase));

        /// <summary>
        /// Asks each member in turn whether this message should notify them and stores the answer
        /// under their person id. Entries for persons absent from chatMembers, such as removed
        /// members flagged true, are left unchanged.
        /// </summary>
        private async Task FillNotifiableAsync(
            Dictionary<int, bool> personsToNotify,
            List<DChatMember> chatMembers,
            INMessage message)
        {
            foreach (var chatMember in chatMembers)
            {
                personsToNotify[chatMember.PersonId] = await chatMember.IsNotifiableAsync(message,
                    async messageId =>
                    {
                        // Loaded through GetMessageAsync, so the member's read access is checked
                        // and related messages are attached.
                        var loaded = await GetMessageAsync(messageId, chatMember.PersonId);
                        // Drops the message being added from the loaded message's related
                        // messages, so the notifiability check sees it without the new one.
                        loaded.RelatedMessages.RemoveAll(x => x.Id == message.Id);
                        return loaded;
                    },
                    async i => await _loadPersonAsync(i)
                );
            }
        }

        /// <summary>
        /// Runs inside the writer callback. It applies the processors, records which persons
        /// receive the message, and returns both the flag dictionary and the member list used later
        /// by FillNotifiableAsync.
        /// </summary>
        private async Task<(MessageProcessResult, List<DChatMember>)> AddMessageCoreAsync(IMessageStorage storage, INMessage message)
        {
            var responseMessages = new List<DMessage>();
            var messagesUpdater = new DatabaseMessagesUpdater(GetProcessors(storage));
            var chat = await storage.LoadChatAsync(message.ChatId, message.CreatorId);
            
            // The processors take the message DTO and the chat info loaded for the creator; their
            // output becomes the response messages in the result.
            var messagesToAdd = await messagesUpdater.AddMessageAsync(new NotifiableDMessage { Message = message.Dto }, chat.DChatInfo);
            responseMessages.AddRange(messagesToAdd);

            var chatMembers = new List<DChatMember>();
            _lastWroteMessageId = message.Id;
            Dictionary<int, bool> personsToNotify;
            if (message.Type != MessageType.MessageRead)
            {
                // All members from DateTime.MinValue onward; this list is also what
                // FillNotifiableAsync later iterates.
                chatMembers = await storage.GetChatMembersAsync(message.ChatId, DateTime.MinValue, false, true);
                personsToNotify = new Dictionary<int, bool>();
                foreach (var chatMember in chatMembers)
                {
                    personsToNotify[chatMember.PersonId] = false; // message for every chat person except creator
                }
            }
            else
            {
                // A read receipt notifies only the author of the message that was read, so the
                // related id is required to find that author.
                if (message.RelatedMessageId == null) throw new PilotServerException("Read message mast have related message");
                var creator = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                personsToNotify = new Dictionary<int, bool> { { creator.CreatorId, false } };
            }
            // Removal changes add each deleted person with flag true, so they are told about their
            // removal.
            if (message.Type == MessageType.ChatMembers)
            {
                var removedMembers = GetRemovedMembers(message.GetChatMemberData());
                foreach (var removedMember in removedMembers)
                {
                    personsToNotify.Add(removedMember, true); // removed members must be notified
                }
            }

            // The creator is excluded from the stored recipients but keeps any key in
            // personsToNotify. Example: members 1, 2 and 3 with creator 2 give personIds [1, 3].
            var personIds = personsToNotify.Keys.Where(x => x != message.CreatorId).ToList();
            if (personIds.Count > 0)
            {
                // Only plain text messages and answers are scanned for mentions when recipients
                // are first stored.
                var isText = message.Type == MessageType.TextMessage || message.Type == MessageType.MessageAnswer;
                var mentionedPersonIds = isText
                    ? await GetMentionedPersonIdsAsync(message, personIds)
                    : new List<int>();
                // ServerDate must be set by this point; the nullable's Value throws when it is
                // null.
                await storage.AddMessagePersonsAsync(message.Id, personIds, message.ChatId, isText, message.ServerDate!.Value, mentionedPersonIds);
            }

            // Editing a text message recomputes mentions from the edited text and stores them on
            // the original message the edit refers to.
            if (personIds.Count > 0 && message.Type == MessageType.EditTextMessage && message.RelatedMessageId.HasValue)
            {
                await storage.SetMessagePersonsMentionAsync(message.RelatedMessageId.Value,
                    await GetMentionedPersonIdsAsync(message, personIds));
            }

            return (new MessageProcessResult(personsToNotify, responseMessages), chatMembers);
        }

        /// <summary>
        /// Returns the subset of personIds mentioned in the message text. It returns an empty list
        /// without loading anyone when there is no data, no text or no '@'; otherwise it loads each
        /// person once and keeps those whose login MessageMentions finds in the message. Persons
        /// that fail to load are skipped.
        /// </summary>
        private async Task<List<int>> GetMentionedPersonIdsAsync(INMessage message, IEnumerable<int> personIds)
        {
            var mentioned = new List<int>();
            var text = message.Data == null ? null : message.GetMessageData<DTextMessageData>()?.Text;
            if (text == null || text.IndexOf('@') < 0) return mentioned;
            foreach (var personId in personIds)
            {
                var person = await _loadPersonAsync(personId);
                if (person != null && MessageMentions.IsPersonMentioned(message, person.Login))
                    mentioned.Add(personId);
            }
            return mentioned;
        }

        /// <summary>
        /// Yields the person id of each change whose IsDeleted is true; null or false entries are
        /// skipped.
        /// </summary>
        private IEnumerable<int> GetRemovedMembers(DChatMembersData chatMembersData)
        {
            foreach (var mc in chatMembersData.Changes)
            {
                if (mc.IsDeleted.HasValue && mc.IsDeleted.GetValueOrDefault())
                {
                    yield return mc.PersonId;
                }
            }
        }

        /// <summary>
        /// The ids are materialized once; an empty list returns before any writer is taken.
        /// </summary>
        public async Task UpdateNotifiedPersonAsync(Guid messageId, IEnumerable<int> notifiedPersons)
        {
            var personIds = notifiedPersons.ToList();
            if (personIds.Count == 0) return;
            await _storagePool.UseWriterAsync(async writer =>
            {
                await writer.SetMessagePersonsSentAsync(messageId, personIds);
            });
        }

        public async Task<List<NotifiableDChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return await _storagePool.Reader.LoadChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
        }

        public async Task<NotifiableDChatInfo> GetChatAsync(int personId, Guid chatId)
        {
            return await _storagePool.Reader.LoadChatAsync(chatId, personId);
        }

        public async Task<DChatInfo> GetPersonalChatAsync(int personId, int currentPersonId)
        {
            return await _storagePool.Reader.LoadPersonalChatAsync(personId, currentPersonId);
        }

        public async Task<int> GetMessagesNumberAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc,
            int? personId = default, MessageType? type = default)
        {
            return await _storagePool.Reader.GetMessagesCountAsync(chatId, dateFromUtc, dateToUtc, personId, type);
        }

        /// <summary>
        /// Checks read access first, then attaches related messages to each returned message,
        /// making one related-message lookup per message.
        /// </summary>
        public async Task<List<DMessage>> GetMessagesAsync(
            int personId,
            Guid chatId,
            DateTime dateFromUtc,
            DateTime dateToUtc,
            int maxCount,
            bool descendingOrder = true)
        {
            await ValidateReadAccessAsync(personId, chatId);
            var messages = await _storagePool.Reader.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxCount, descendingOrder);
            foreach (var message in messages)
            {
                var relatedMessages = await GetRelatedMessagesAsync(message, personId);
                message.RelatedMessages.AddRange(relatedMessages);
            }

            return messages;
        }

        public async Task<DMessage> GetChatCreationMessageAsync(Guid chatId, int personId)
        {
            await ValidateReadAccessAsync(personId, chatId);
            return await _storagePool.Reader.GetChatCreationMessageAsync(chatId);
        }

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

        /// <summary>
        /// Returns the reader's task directly, with no access check and no related messages
        /// attached.
        /// </summary>
        public Task<List<(DMessage, DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
        {
            return _storagePool.Reader.GetUnsentMessagesAsync(personId, fromDate);
        }

        public async Task SetIsSentAsync(Guid messageId, int personId)
        {
            await _storagePool.UseWriterAsync(async (writer) =>
            {
                await writer.SetMessagePersonSentAsync(messageId, personId);
            });
        }

        /// <summary>
        /// Content validation against the shared reader and object loader, separate from the input
        /// check MessageInputValidator does in AddMessageAsync.
        /// </summary>
        public Task ValidateAsync(INMessage message)
        {
            return MessageValidator.ValidateAsync(message, _storagePool.Reader, _loadObj);
        }

        /// <summary>
        /// Collects the stored related messages, and for an answer also the replied message. That
        /// one is loaded through GetMessageAsync, so it carries its own related messages and the
        /// reader's access to it is checked. For answers RelatedMessageId must be set.
        /// </summary>
        private async Task<List<DMessage>> GetRelatedMessagesAsync(DMessage message, int personId)
        {
            var list = new List<DMessage>();
            list.AddRange(await _storagePool.Reader.GetRelatedMessagesAsync(message.Id));
            if (message.Type == MessageType.MessageAnswer)
            {
                var repliedMessage = await GetMessageAsync(message.RelatedMessageId.Value, personId);
                list.Add(repliedMessage);
            }

            return list;
        }

        public async Task SetAllIsSentAsync(int personId, DateTime toDate)
        {
            await _storagePool.UseWriterAsync(async (writer) =>
            {
                await writer.SetAllIsSentAsync(personId, toDate);
            });
        }

        /// <summary>
        /// Starts the enqueue and returns at once without waiting; failures are logged in
        /// EnqueueSetAllIsSentAsync.
        /// </summary>
        public void EnqueueSetAllIsSent(int personId, DateTime toDate)
        {
            EnqueueSetAllIsSentAsync(personId, toDate);
        }

        private async Task EnqueueSetAllIsSentAsync(int personId, DateTime toDate)
        {
            try
            {
                // Any exception that reaches this await is logged with the time of toDate rather
                // than rethrown, since no caller observes this task.
                await _setAllIsSentQueue.EnqueueAsync(
                    async _ => await SetAllIsSentAsync(personId, toDate),
                    System.Threading.CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.Error($"Set all messages as sent in background is failed. {toDate.ToLongTimeString()}", ex);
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
        /// Only text messages and answers can trigger the first-message membership change.
        /// </summary>
        public async Task SendInitiatedMessagesAsync(INMessage message, IMessagesBackendAsync backend)
        {
            if (message.Type != MessageType.TextMessage && message.Type != MessageType.MessageAnswer) return;

            var chat = await _storagePool.Reader.SelectChatAsync(message.ChatId);
            await SendUnmuteOnFirstMessageAsync(message, backend, chat);
        }

        /// <summary>
        /// Guid.Empty from the reader means no message carries this third-party info, and null is
        /// returned. Otherwise the message goes through the same access check and related-message
        /// loading as GetMessageAsync.
        /// </summary>
        public async Task<DMessage> SelectThirdPartyMessageAsync(string thirdPartyInfo, int personId)
        {
            var messageId = await _storagePool.Reader.SelectThirdPartyMessageAsync(thirdPartyInfo);
            if (messageId == Guid.Empty) return null;
            var message = await _storagePool.Reader.LoadMessageAsync(messageId);
            await ValidateReadAccessAsync(personId, message.ChatId);
            var relatedMessages = await GetRelatedMessagesAsync(message, personId);
            message.RelatedMessages.AddRange(relatedMessages);
            return message;
        }

        /// <summary>
        /// Plain lookup: no access check and no related messages attached.
        /// </summary>
        public async Task<DMessage> FindMessageAsync(Guid messageId)
        {
            return await _storagePool.Reader.LoadMessageAsync(messageId);
        }

        /// <summary>
        /// Throws PilotServerNotFoundException when the id is unknown, then checks read access
        /// before attaching related messages.
        /// </summary>
        public async Task<DMessage> GetMessageAsync(Guid messageId, int personId)
        {
            var message = await _storagePool.Reader.LoadMessageAsync(messageId);
            if (message == null) 
                throw new PilotServerNotFoundException($"Message {messageId} not found.");
            await ValidateReadAccessAsync(personId, message.ChatId);
            var relatedMessages = await GetRelatedMessagesAsync(message, personId);
            message.RelatedMessages.AddRange(relatedMessages);
            return message;
        }

        /// <summary>
        /// Membership and chat lookups are passed as delegates, so MessageValidator decides when
        /// each query runs.
        /// </summary>
        public Task ValidateReadAccessAsync(int personId, Guid chatId)
        {
            return MessageValidator.ValidateReadAccessAsync(
                chatId,
                () => _storagePool.Reader.CheckIfUserInChatAsync(personId, chatId),
                () => _storagePool.Reader.SelectChatAsync(chatId),
                personId);
        }

        /// <summary>
        /// In an object-related (public) chat, the sender's first post makes them a notified, non-viewer member.
        /// </summary>
        private async Task SendUnmuteOnFirstMessageAsync(INMessage message, IMessagesBackendAsync backend, DChat chat)
        {
            // Chats of any other kind are left untouched.
            if (chat.Type != ChatKind.ObjectRelated) return;

            var member = await _storagePool.Reader.GetChatMemberAsync(chat.Id, message.CreatorId);
            // A member who already gets notifications needs no change.
            if (member != null && member.IsNotifiable) return;
            var isMemberViewer = member != null && member.IsViewerOnly;
            // A person who is not a viewer-only member, including a non-member, counts as a viewer
            // when they have no text messages in this chat up to now. Example: no member row and a
            // count of 0 gives true, so the membership edit is sent.
            if (!isMemberViewer)
                isMemberViewer = (await _storagePool.Reader.GetMessagesCountAsync(message.ChatId, DateTime.MinValue,
                DateTime.UtcNow, message.CreatorId, MessageType.TextMessage)) == 0;

            if (isMemberViewer)
            {
                // The change is sent through the backend as a chat members message in the sender's
                // name, turning notifications on and viewer-only off.
                var modifier = new MessageModifierAsync(backend, message.CreatorId);
                modifier.EditMember(chat.Id, message.CreatorId)
                    .SetNotifications(true)
                    .SetIsViewerOnly(false);
                await modifier.SendChatMembersMessageAsync(chat.Name, DateTime.UtcNow);
            }
        }

        public void Dispose()
        {
            // Starts disposing the queue and returns without waiting for it to finish.
            _setAllIsSentQueue.DisposeAsync().AsTask();
        }
    }
}
