/*
 * Relays every message-provider callback to the wrapped listener by queuing it on the dispatcher
 * with the same arguments, so each method returns before the listener runs. The closures capture
 * argument references rather than copies. A caller that modifies a passed collection before the
 * dispatcher runs will therefore have that change seen by the listener. Nothing here checks the
 * constructor arguments.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DispatchingMessagesProviderListener : IMessagesProviderListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IMessagesProviderListener _listener;

        public DispatchingMessagesProviderListener(IContextThreadDispatcher dispatcher, IMessagesProviderListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        /// <summary>
        /// A requestingListener left at its default null is forwarded as null.
        /// </summary>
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
            // Unlike the chat and member updates, requestingListener has no default here, so
            // callers must pass it explicitly.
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

        /// <summary>
        /// The List&lt;DMessage&gt; is captured by reference, so any additions or removals made by
        /// the caller before the queued call runs are visible to the listener.
        /// </summary>
        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateAttachments(messages, chatId, requestingListener));
        }

        /// <summary>
        /// The online and offline notices are queued separately. Their relative order depends on
        /// the dispatcher running queued actions in the order they were posted.
        /// </summary>
        public void NotifyPersonOnline(int personId)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifyPersonOnline(personId));
        }

        public void NotifyPersonOffline(int personId)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifyPersonOffline(personId));
        }
    }
}
