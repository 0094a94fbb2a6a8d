/*
 * Acts as an IRemoteMessagesListener that forwards every call to the listener held in Listener,
 * and silently drops the call when Listener is null. Every method returns void, so a dropped call
 * simply has no effect. The target can be assigned or replaced at any time after construction.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.LocalStorage.Nullable
{
    internal class NullableRemoteMessagesListener : IRemoteMessagesListener
    {
        /// <summary>
        /// Null until assigned. Each forwarding method reads it at call time, so a change takes
        /// effect on the next call.
        /// </summary>
        public IRemoteMessagesListener Listener { get; set; }

        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            Listener?.NotifyMessageCreated(message);
        }

        public void NotifyMessagesLoaded(IEnumerable<DMessage> messages,
            IResultListener<INMessage> requestingListener = null)
        {
            Listener?.NotifyMessagesLoaded(messages, requestingListener);
        }

        public void NotifyChatsLoaded(IEnumerable<NotifiableDChatInfo> chats,
            IResultListener<INChatInfo> requestingListener = null)
        {
            Listener?.NotifyChatsLoaded(chats, requestingListener);
        }

        public void NotifyChatMembersLoaded(IEnumerable<DChatMember> members,
            IResultListener<INChatMember> requestingListener)
        {
            Listener?.NotifyChatMembersLoaded(members, requestingListener);
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            Listener?.NotifyTypingMessage(chatId, personId);
        }

        public void CreateNotification(DNotification notification)
        {
            Listener?.CreateNotification(notification);
        }

        public void MarkAsRejected(DMessage message)
        {
            Listener?.MarkAsRejected(message);
        }

        public void MarkAsSent(DMessage message)
        {
            Listener?.MarkAsSent(message);
        }

        public void NotifyPersonOnline(int personId)
        {
            Listener?.NotifyPersonOnline(personId);
        }

        public void NotifyPersonOffline(int personId)
        {
            Listener?.NotifyPersonOffline(personId);
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
            Listener?.UpdateLastMessageDate(maxDate);
        }

        public void NotifyLoadMessage(MessageSearchResult message,
            IResultListenerNonCollection<MessageSearchResult> requestingListener)
        {
            Listener?.NotifyLoadMessage(message, requestingListener);
        }

        public void ProcessRemoteSearchResult(Guid searchId, DMessageSearchResult searchResult,
            IResultListenerNonCollection<MessageSearchResult> listener)
        {
            Listener?.ProcessRemoteSearchResult(searchId, searchResult, listener);
        }
    }
}
