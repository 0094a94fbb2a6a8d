/*
 * Receives chat data from the messages provider. Chats, members and messages arrive with a
 * LoadResultKind and an optional requesting listener that defaults to null, along with
 * notifications, typing signals, attachments per chat and presence changes.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    public interface IMessagesProviderListener
    {
        void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null);
        void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null);
        void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener = null);
        void UpdateNotifications(IEnumerable<INNotification> notifications);
        void NotifyTypingMessage(System.Guid chatId, int personId);
        /// <summary>
        /// Attachments arrive as a DMessage list plus the chat id, and here the requesting listener
        /// has no default.
        /// </summary>
        void UpdateAttachments(List<DMessage> messages, System.Guid chatId, IListener<INChatRelation> requestingListener);
        void NotifyPersonOnline(int personId);
        void NotifyPersonOffline(int personId);
    }
}
