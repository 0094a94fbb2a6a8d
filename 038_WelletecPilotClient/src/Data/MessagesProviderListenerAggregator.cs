/*
 * Fans out each messaging-provider callback to the registered listeners in the order they were
 * added. Registration and every broadcast lock the same list, so listeners are called one after
 * another while the lock is held. A registration from another thread waits until the broadcast
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.Client.Data
{
    internal class MessagesProviderListenerAggregator : IMessagesProviderListener
    {
        public void AddListener(IMessagesProviderListener listener)
        {
            lock (_listeners)
            {
                // Add appends, so the listeners added earliest are called first, and a listener
                // added twice is called twice.
                _listeners.Add(listener);
            }
        }

        public void RemoveListener(IMessagesProviderListener listener)
        {
            lock (_listeners)
            {
                // List.Remove takes out only the first matching entry, so a listener added twice
                // stays registered once. A listener that was never added is ignored.
                _listeners.Remove(listener);
            }
        }

        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            lock (_listeners)
            {
                // The incoming sequence is materialised once, so a lazy sequence is enumerated a
                // single time and every listener gets the same list instead of re-running the
                // query.
                var chats = chatInfos.ToList();
                foreach (var listener in _listeners)
                {
                    // requestingListener is passed unchanged to every registered listener, not
                    // only to the one that made the request.
                    listener.UpdateChats(chats, resultKind, requestingListener);
                }   
            }
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            lock (_listeners)
            {
                var chatMembers = members.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateChatMembers(chatMembers, resultKind, requestingListener);
                }
            }
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            lock (_listeners)
            {
                var newMessages = messages.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateMessages(newMessages, resultKind, requestingListener);
                }
            }
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_listeners)
            {
                var newNotifications = notifications.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateNotifications(newNotifications);
                }
            }
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    listener.NotifyTypingMessage(chatId, personId);
                }
            }
        }

        /// <summary>
        /// Unlike the other updates, the messages list is passed straight through without a copy,
        /// so every listener receives the same List instance.
        /// </summary>
        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    listener.UpdateAttachments(messages, chatId, requestingListener);
                }
            }
        }

        private readonly List<IMessagesProviderListener> _listeners = new List<IMessagesProviderListener>();
    }
}
