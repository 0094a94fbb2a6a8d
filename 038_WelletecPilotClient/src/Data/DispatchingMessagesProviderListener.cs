/*
 * Wraps a messages provider listener and forwards every chat, member, message, notification,
 * typing and attachment update to it by queuing the same call on a context thread dispatcher. Each
 * method returns as soon as the call is queued, so the wrapped listener runs later on the
 * dispatcher's thread, in the order the dispatcher runs queued work. Every argument, including the
 * requesting listener, is captured by the lambda and passed on unchanged.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.Client.Data
{
    internal class DispatchingMessagesProviderListener : IMessagesProviderListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IMessagesProviderListener _listener;

        public DispatchingMessagesProviderListener(IContextThreadDispatcher dispatcher, IMessagesProviderListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateChats(chatInfos, resultKind, requestingListener));
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateChatMembers(members, resultKind, requestingListener));
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateMessages(messages, resultKind, requestingListener));
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateNotifications(notifications));
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifyTypingMessage(chatId, personId));
        }

        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            // The message list is captured by reference, so the wrapped listener sees any change
            // the caller makes to it before the queued call runs.
            _dispatcher.BeginInvoke(() => _listener.UpdateAttachments(messages, chatId, requestingListener));
        }
    }
}
