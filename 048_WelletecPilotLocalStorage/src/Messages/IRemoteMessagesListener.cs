/*
 * Declares the callbacks the remote messaging side reports into: created and loaded messages,
 * chats and members, send outcome, typing, presence, notifications and search results.
 * MessageSearchKind chooses between remote and local search. The loaded-data callbacks carry back
 * the requesting listener, which defaults to null where a request was made without one.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages
{
    public enum MessageSearchKind
    {
        Remote,
        Local
    }

    interface IRemoteMessagesListener
    {
        void NotifyMessageCreated(NotifiableDMessage message);
        void NotifyMessagesLoaded(IEnumerable<DMessage> messages, IResultListener<INMessage> requestingListener = null);
        void NotifyChatsLoaded(IEnumerable<NotifiableDChatInfo> chats, IResultListener<INChatInfo> requestingListener = null);
        void NotifyLoadMessage(MessageSearchResult message, IResultListenerNonCollection<MessageSearchResult> requestingListener);
        void NotifyChatMembersLoaded(IEnumerable<DChatMember> members, IResultListener<INChatMember> requestingListener = null);
        void NotifyTypingMessage(Guid chatId, int personId);
        void CreateNotification(DNotification notification);
        void MarkAsRejected(DMessage message);
        void MarkAsSent(DMessage message);
        void NotifyPersonOnline(int personId);
        void NotifyPersonOffline(int personId);
        void UpdateLastMessageDate(DateTime maxDate);
        /// <summary>
        /// Takes the search id together with the result and the listener that asked for it.
        /// </summary>
        void ProcessRemoteSearchResult(Guid searchId, DMessageSearchResult searchResult, IResultListenerNonCollection<MessageSearchResult> listener);
    }
}
