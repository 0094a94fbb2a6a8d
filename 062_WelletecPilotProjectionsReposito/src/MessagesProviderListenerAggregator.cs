/*
 * Relays every message-provider callback to all registered listeners in the order they were added.
 * Each broadcast holds a lock on the listener list for its whole run. Adding or removing a
 * listener from another thread therefore waits until a running broadcast has finished. Collection
 * arguments are turned into a list once and the same list is shared by all listeners.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class MessagesProviderListenerAggregator : IMessagesProviderListener
    {
        private readonly List<IMessagesProviderListener> _listeners = new List<IMessagesProviderListener>();

        public void AddListener(IMessagesProviderListener listener)
        {
            lock (_listeners)
            {
                // Listeners are appended, so they are called in registration order. Adding the
                // same listener twice makes it receive every call twice.
                _listeners.Add(listener);
            }
        }

        public void RemoveListener(IMessagesProviderListener listener)
        {
            lock (_listeners)
            {
                // List.Remove drops only the first occurrence of the listener.
                _listeners.Remove(listener);
            }
        }

        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind,
            IResultListener<INChatInfo> requestingListener = null)
        {
            lock (_listeners)
            {
                // The sequence is materialised once, so a lazy source is enumerated a single time
                // rather than once per listener, and every listener gets the same list.
                var items = chatInfos.ToList();
                foreach (var listener in _listeners)
                {
                    // requestingListener is passed unchanged to every listener, not only to the
                    // one that made the request.
                    listener.UpdateChats(items, resultKind, requestingListener);
                }
            }
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind,
            IResultListener<INChatMember> requestingListener = null)
        {
            lock (_listeners)
            {
                // This uses the same single materialisation as UpdateChats.
                var items = members.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateChatMembers(items, resultKind, requestingListener);
                }
            }
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            lock (_listeners)
            {
                // This uses the same single materialisation as UpdateChats.
                var items = messages.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateMessages(items, resultKind, requestingListener);
                }
            }
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_listeners)
            {
                // This uses the same single materialisation as UpdateChats.
                var items = notifications.ToList();
                foreach (var listener in _listeners)
                {
                    listener.UpdateNotifications(items);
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
        /// The caller's messages list is forwarded as is, with no copy, so all listeners receive
        /// the same list instance.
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

        public void NotifyPersonOnline(int personId)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    listener.NotifyPersonOnline(personId);
                }
            }
        }

        public void NotifyPersonOffline(int personId)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    listener.NotifyPersonOffline(personId);
                }
            }
        }
    }
}
