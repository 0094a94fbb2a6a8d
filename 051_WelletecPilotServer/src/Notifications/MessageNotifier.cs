/*
 * Keeps a thread-shared map from (database name, person id) to that person's registered callbacks
 * and pushes new-message and typing notifications through it. Register and unregister add or
 * remove wrapped callbacks under a lock on the map. Any callback whose notify call returns false
 * is treated as disconnected and dropped after the notification pass.
 */
namespace Welletec.Pilot.Server.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Api.Contracts;

    public class MessageNotifier : IMessageNotifier
    {
        /// <summary>
        /// Lists are never removed from the map, even when empty, so a registered key can hold zero
        /// callbacks.
        /// </summary>
        private readonly Dictionary<Tuple<string, int>, List<MessageCallbackSafeWrapper>> _callbacks =
            new Dictionary<Tuple<string, int>, List<MessageCallbackSafeWrapper>>();

        public void RegisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            lock (_callbacks)
            {
                var key = new Tuple<string, int>(databaseName, personId);
                List<MessageCallbackSafeWrapper> callbackList;

                if (_callbacks.TryGetValue(key, out callbackList))
                {
                    callbackList.Add(new MessageCallbackSafeWrapper(callback));
                }
                else
                {
                    _callbacks[key] = new List<MessageCallbackSafeWrapper>()
                    {
                        new MessageCallbackSafeWrapper(callback)
                    };
                }
            }
        }

        public void UnregisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            lock (_callbacks)
            {
                // A fresh wrapper is built only to match the stored one, so removal depends on
                // wrapper equality matching the wrapped callback.
                RemoveCallback(databaseName, personId, new MessageCallbackSafeWrapper(callback));
            }
        }

        /// <summary>
        /// Callers must already hold the lock on _callbacks. A key that is not found is ignored,
        /// and List.Remove drops only the first equal entry.
        /// </summary>
        private void RemoveCallback(string databaseName, int personId, MessageCallbackSafeWrapper callback)
        {
            var key = new Tuple<string, int>(databaseName, personId);
            List<MessageCallbackSafeWrapper> callbackList;

            if (_callbacks.TryGetValue(key, out callbackList))
            {
                callbackList.Remove(callback);
            }
        }

        public List<int> Send(DMessage message, string databaseName, Dictionary<int, bool> membersList, IMessageCallback excludingCallback)
        {
            var respondents = new List<int>();

            foreach (var member in membersList)
            {
                var key = new Tuple<string, int>(databaseName, member.Key);

                // The lock is taken once per member, so other threads can register or unregister
                // between members, and notifications run while it is held.
                lock (_callbacks)
                {
                    var failCallbacks = new List<MessageCallbackSafeWrapper>();
                    List<MessageCallbackSafeWrapper> callbackList;

                    if (_callbacks.TryGetValue(key, out callbackList))
                    {
                        // The excluded callback is skipped but stays in the list, so it still
                        // counts toward the member being online.
                        var targetCallbacks = callbackList.Where(c => excludingCallback == null ||
                            !Equals(c, new MessageCallbackSafeWrapper(excludingCallback)));

                        foreach (var callback in targetCallbacks)
                        {
                            //a subscriber that does not respond is treated as disconnected
                            if (!callback.NotifyMessageCreated(new NotifiableDMessage { Message = message, IsNotifiable = member.Value }))
                            {
                                failCallbacks.Add(callback);
                            }
                        }

                        // Failures are removed only after the loop, because removing from
                        // callbackList while the lazy Where query is still enumerating it would
                        // throw.
                        foreach (var failCallback in failCallbacks)
                        {
                            RemoveCallback(key.Item1, key.Item2, failCallback);
                        }

                        // For example, with members {5: true, 7: false}, if person 5 has two
                        // callbacks and one fails, one remains and 5 is returned. Person 7 has no
                        // entry, so 7 is not returned.
                        if (callbackList.Count > 0)//member online
                        {
                            respondents.Add(member.Key);
                        }
                    }
                }
            }

            return respondents;
        }

        public void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList)
        {
            // The typing person is left out. A person id listed twice gets notified twice.
            var keys = personIdList.Where(x => x != personId).Select(x => Tuple.Create(databaseName, x));
            var list = new List<Tuple<int, MessageCallbackSafeWrapper>>();

            // Only the snapshot of targets is taken under the lock, so the typing notifications
            // themselves run unlocked.
            lock (_callbacks)
            {
                foreach (var key in keys)
                {
                    List<MessageCallbackSafeWrapper> callbackList;
                    if (_callbacks.TryGetValue(key, out callbackList))
                    {
                        list.AddRange(callbackList.Select(c => Tuple.Create(key.Item2, c)));
                    }
                }
            }

            var failList = new List<Tuple<int, MessageCallbackSafeWrapper>>();
            foreach (var item in list)
            {
                if (!item.Item2.NotifyTypingMessage(chatId, personId))
                {
                    failList.Add(item);
                }
            }

            foreach (var fail in failList)
            {
                // UnregisterCallback takes the lock again for each failed callback.
                UnregisterCallback(databaseName, fail.Item1, fail.Item2.Callback);
            }
        }
    }
}
