/*
 * Bridges the server messages API and the local listener in both directions. Request methods call
 * IMessagesApi synchronously and pass what comes back to _listener together with the caller's
 * listener, instead of returning it. The IMessageCallback methods forward pushes from the server
 * to the same listener unchanged. SendMessage is the one place that turns server failures into
 * message state.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using static Welletec.Pilot.DataModifier.Modifier;
using log4net;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class RemoteMessages : IRemoteMessages, IMessageCallback
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof (RemoteMessages));
        private readonly IRemoteMessagesListener _listener;
        private readonly IMessagesApi _messagesApi;

        public RemoteMessages(IMessagesApi messagesApi, IRemoteMessagesListener listener)
        {
            if (messagesApi == null) throw new ArgumentNullException("messagesApi");
            if (listener == null) throw new ArgumentNullException("listener");
            _listener = listener;
            _messagesApi = messagesApi;
        }

        public void Open(DateTime lastMessageDateTime)
        {
            _messagesApi.Open(30, lastMessageDateTime);
        }


        public void SendMessage(INMessage message)
        {
            try
            {
                // The date returned by the server is written into the message DTO before it is
                // marked sent, so the listener sees the server timestamp.
                message.Dto.ServerDate = _messagesApi.SendMessage(message.Dto);
                _listener.MarkAsSent(message.Dto);
            }
            catch (PilotServerRelatedChatObjectNotFoundException e)
            {
                // Offline and related-object-not-found failures only log, so the message is marked
                // neither sent nor rejected.
                _logger.Debug($"Message {message.Id} was not accepted by server. Will try again. Exception: {e}");
            }
            catch (PilotServerOfflineException e)
            {
                _logger.Debug($"Message {message.Id} was not accepted by server. Will try again. Exception: {e}");
            }
            catch (PilotServerException e)
            {
                // Any other PilotServerException marks the message rejected; exceptions outside
                // PilotServerException are not caught and reach the caller.
                _listener.MarkAsRejected(message.Dto);
                _logger.Debug($"Message {message.Id} marked as rejected. Exception: {e}");
            }
        }
        public void LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber,
            IResultListener<INMessage> listener)
        {
            // Only Item1 of the returned tuple is used.
            var conn = _messagesApi.GetMessages(chatId, dateFromUtc, dateToUtc, maxNumber, true);
            _listener.NotifyMessagesLoaded(conn.Item1, listener);
        }

        public void LoadChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN,
            IResultListener<INChatInfo> listener = null, bool skipObjectRelated = true)
        {
            var dChats = _messagesApi.GetNotifiableChats(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            // The requesting listener is not notified here; it travels with the chats to
            // _listener.
            _listener.NotifyChatsLoaded(dChats, listener);
        }


        public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            var searchResult = _messagesApi.SearchMessages(searchDefinition);
            // The search definition's Id is passed along with the result.
            _listener?.ProcessRemoteSearchResult(searchDefinition.Id, searchResult, listener);
        }

        public void LoadMessage(Guid messageId, SearchInfo searchInfo, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            var message = _messagesApi.GetMessage(messageId);
            // The fetched message is wrapped in a one-element list with the caller's SearchInfo to
            // form a MessageSearchResult.
            _listener.NotifyLoadMessage(new MessageSearchResult(new List<DMessage>(){ message }, searchInfo), listener);
        }

        public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener = null)
        {
            var chatInfo = _messagesApi.GetNotifiableChat(chatId);
            // The single chat is wrapped in an array so it takes the same NotifyChatsLoaded path
            // as bulk loads.
            _listener.NotifyChatsLoaded(new[] { chatInfo }, listener);
        }

        public void LoadPersonalChat(int personId, IResultListener<INChatInfo> requestingListener)
        {
            var personalChat = _messagesApi.GetNotifiablePersonalChat(personId);
            _listener.NotifyChatsLoaded(new[] {personalChat}, requestingListener);
        }

        public void LoadChatCreationMessage(Guid chatId)
        {
            var message = _messagesApi.GetChatCreationMessage(chatId);
            // The creation message is fed in through NotifyMessageCreated, the same call used for
            // messages the server pushes.
            _listener.NotifyMessageCreated(new NotifiableDMessage(){Message = message});
        }

        public void LoadChatMembers(Guid chatId, DateTime fromDateUtc, IResultListener<INChatMember> listener)
        {
            var members = _messagesApi.GetChatMembers(chatId, fromDateUtc);
            _listener.NotifyChatMembersLoaded(members, listener);
        }

        public void CheckIsOnline(int personId)
        {
            var isOnline = _messagesApi.CheckIsOnline(personId);
            // The boolean answer becomes the same online and offline notifications the server
            // sends through NotifyOnline and NotifyOffline.
            if (isOnline)
                _listener.NotifyPersonOnline(personId);
            else
                _listener.NotifyPersonOffline(personId);
        }

        public void TypingMessage(Guid chatId)
        {
            _messagesApi.TypingMessage(chatId);
        }

        public void LoadMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener)
        {
            // Unlike the other loads, these results go straight to requestingListener and never
            // reach _listener.
            var messages = _messagesApi.GetMessagesWithAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize);
            var relations = new List<DChatRelation>();

            foreach (var message in messages)
            {
                var attachments = message.GetMessageData<DTextMessageData>().Attachments;
                foreach (var attachment in attachments)
                {
                    // Each attachment gets its message's actual date converted to local time, so
                    // two attachments on one message receive the same time.
                    attachment.AttachedTime = message.GetActualDateTime().ToLocalTime();
                    relations.Add(attachment);
                }
            }

            // With no messages or no attachments the listener is still notified, with an empty
            // list.
            requestingListener.Notify(relations);
        }

        public void LoadRelatedChats(int personId, Guid objectId, ChatRelationType relationType,
            IResultListener<INChatInfo> requestingListener)
        {
            var chats = _messagesApi.GetRelatedChats(personId, objectId, relationType);
            _listener.NotifyChatsLoaded(chats, requestingListener);
        }

        /// <summary>
        /// The server push callbacks from here on forward to _listener with no changes.
        /// </summary>
        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            _listener.NotifyMessageCreated(message);
        }

        public void NotifyMessagesCreated(List<NotifiableDMessage> messages)
        {
            // Messages are forwarded one at a time in list order, each as a separate
            // NotifyMessageCreated call.
            foreach (var message in messages)
            {
                _listener.NotifyMessageCreated(message);
            }
        }
        
        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            _listener.NotifyTypingMessage(chatId, personId);
        }

        public void CreateNotification(DNotification notification)
        {
            _listener.CreateNotification(notification);
        }

        public void NotifyOnline(int personId)
        {
            _listener.NotifyPersonOnline(personId);
        }

        public void NotifyOffline(int personId)
        {
            _listener.NotifyPersonOffline(personId);
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
            _listener.UpdateLastMessageDate(maxDate);
        }
    }
}
