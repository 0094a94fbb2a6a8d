/*
 * Keeps, for each pair of database name and person id, a set of wrapped message callbacks, and
 * uses them to push new messages, typing notices and online or offline notices to connected
 * people. Registering adds a callback, tells every person-state listener that the person is
 * online, and then tells the other people of the same database. Any delivery that returns false
 * unregisters that callback on the spot, and this can in turn send an offline notice. A person
 * counts as online while their set holds at least one callback.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Notifications
{
    public class MessageCallbackPool : IMessageCallbackPool
    {
        private readonly ConcurrentHashSet<IPersonConnectionStateListener> _personConnectionStateListeners = new ();
        /// <summary>
        /// Keyed by (database name, person id). The inner dictionary serves as a set, and its byte
        /// value is unused. Emptied sets are never removed here, so an entry can exist with no
        /// callbacks.
        /// </summary>
        private readonly ConcurrentDictionary<(string, int), ConcurrentDictionary<MessageCallbackSafeWrapper, byte>> _callbacks = new ();

        public void RegisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            var callbacks = _callbacks.GetOrAdd((databaseName, personId), _ => new ());
            callbacks.TryAdd(new MessageCallbackSafeWrapper(callback), 0);
            // Listeners are told "online" on each registration, including a further callback for
            // someone who is already online.
            foreach (var personConnectionStateListener in _personConnectionStateListeners)
            {
                personConnectionStateListener.SetPersonOnline(databaseName, personId);
            }

            NotifyOnline(databaseName, personId);
        }

        public void UnregisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            // Others get the offline notice only when this removal takes away the person's last
            // callback. Listeners hear "offline" only when the last callback goes.
            var wasOnline = CheckIsOnline(databaseName, personId);
            RemoveCallback(databaseName, personId, new MessageCallbackSafeWrapper(callback));
            if (wasOnline && !CheckIsOnline(databaseName, personId))
                NotifyOffline(databaseName, personId);
        }

        private void RemoveCallback(string databaseName, int personId, MessageCallbackSafeWrapper callback)
        {
            var key = (databaseName, personId);

            // An unknown key, or a callback not in the set, leaves everything unchanged and sends
            // no listener call.
            if (!_callbacks.TryGetValue(key, out var callbacks)) return;
            if (!callbacks.TryRemove(callback, out _)) return;

            if (callbacks.IsEmpty)
            {
                foreach (var personConnectionStateListener in _personConnectionStateListeners)
                {
                    personConnectionStateListener.SetPersonOffline(databaseName, personId);
                }
            }
        }

        /// <summary>
        /// Each member id maps to whether the message is notifiable for that person, and that flag
        /// is copied into every NotifiableDMessage sent to their callbacks. The work is
        /// synchronous, so the returned task is already complete. Example: members {5: true, 7:
        /// false}, where person 5 has two callbacks and one returns false, and person 7 has none.
        /// The failing callback is unregistered, 5 still has one callback, so the result is [5].
        /// </summary>
        public Task<List<int>> SendMessageAsync(DMessage message, string databaseName, Dictionary<int, bool> membersList)
        {
            var result = new List<int>();
            foreach (var receiver in membersList)
            {
                var key = (databaseName, receiver.Key);
                if (_callbacks.TryGetValue(key, out var callbacks))
                {
                    foreach (var callback in callbacks)
                    {
                        if (!callback.Key.NotifyMessageCreated(new NotifiableDMessage()
                        {
                            Message = message,
                            IsNotifiable = receiver.Value
                        })) UnregisterCallback(key.Item1, key.Item2, callback.Key.Callback);
                    }
                    // Counted after failed callbacks are removed, so a member whose every callback
                    // failed is left out.
                    if(callbacks.Count>0) result.Add(receiver.Key);
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// The typing person is never notified of their own typing, even when their id is in the
        /// list.
        /// </summary>
        public void TypingMessage(string databaseName, System.Guid chatId, int personId, IEnumerable<int> personIdList)
        {
            foreach (var to in personIdList)
            {
                if (to == personId) continue;
                var key = (databaseName, to);
                if (_callbacks.TryGetValue(key, out var callbacks))
                {
                    foreach (var callback in callbacks)
                    {
                        if (!callback.Key.NotifyTypingMessage(chatId, personId))
                            UnregisterCallback(databaseName, to, callback.Key.Callback);
                    }
                }
            }
        }

        public void NotifyOnline(string databaseName, int personId)
        {
            // Scans every key, not just this database's, filtering by database name and skipping
            // the subject's own key.
            foreach (var dictItem in _callbacks)
            {
                if (dictItem.Key.Item1 != databaseName || dictItem.Key.Item2 == personId) continue;
                foreach (var subscriber in dictItem.Value)
                {
                    // A failed online notice unregisters that subscriber, which may in turn
                    // announce that subscriber's person as offline to the rest of the database.
                    if (!subscriber.Key.NotifyOnline(personId))
                        UnregisterCallback(databaseName, dictItem.Key.Item2, subscriber.Key.Callback);
                }
            }
        }

        public void NotifyOffline(string databaseName, int personId)
        {
            foreach (var dictItem in _callbacks)
            {
                if (dictItem.Key.Item1 != databaseName || dictItem.Key.Item2 == personId) continue;
                foreach (var subscriber in dictItem.Value)
                {
                    if (!subscriber.Key.NotifyOffline(personId))
                        UnregisterCallback(databaseName, dictItem.Key.Item2, subscriber.Key.Callback);
                }
            }
        }

        public bool CheckIsOnline(string databaseName, int person)
        {
            // Tests the count rather than key presence, because emptied sets stay in the
            // dictionary.
            return _callbacks.TryGetValue((databaseName, person), out var callbacks) &&
                   callbacks.Count > 0;
        }

        public void SubscribePersonState(IPersonConnectionStateListener personConnectionStateListener)
        {
            _personConnectionStateListeners.TryAdd(personConnectionStateListener);
        }

        public void UnSubscribePersonState(IPersonConnectionStateListener personConnectionStateListener)
        {
            _personConnectionStateListeners.TryRemove(personConnectionStateListener);
        }
    }
}
