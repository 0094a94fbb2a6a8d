/*
 * Keeps, for each pair of database name and person id, the set of live client callbacks. It
 * delivers messages, typing signals and online/offline changes through those callbacks. A callback
 * that reports a failed delivery is unregistered at once, and that can cascade into an offline
 * broadcast for its owner. Person-state listeners are told when a person registers a callback and
 * when the person's last callback is removed. Other people in the same database hear about these
 * changes through NotifyOnline and NotifyOffline. A person counts as online while their set is
 * non-empty, and emptied sets stay in the map.
 */
using System;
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
        /// <summary>
        /// Listeners get SetPersonOnline on every registration and SetPersonOffline when a person's
        /// last callback is removed.
        /// </summary>
        private readonly ConcurrentHashSet<IPersonConnectionStateListener> _personConnectionStateListeners =
            new ConcurrentHashSet<IPersonConnectionStateListener>();

        /// <summary>
        /// The outer key is (databaseName, personId). The inner dictionary serves as a concurrent
        /// set of wrapped callbacks, and its byte value is always 0 and never read. Enumerating it
        /// while entries are added or removed does not throw, and the delivery loops below rely on
        /// that when they unregister failing callbacks mid-iteration.
        /// </summary>
        private readonly ConcurrentDictionary<ValueTuple<string, int>,
                ConcurrentDictionary<MessageCallbackSafeWrapper, byte>>
            _callbacks =
                new ConcurrentDictionary<ValueTuple<string, int>, ConcurrentDictionary<MessageCallbackSafeWrapper, byte>>();

        /// <summary>
        /// Listeners hear SetPersonOnline on every call, even when the person already had
        /// callbacks. After that, the other people of the same database are told this person is
        /// online.
        /// </summary>
        public void RegisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            var key = (databaseName, personId);
            // GetOrAdd creates the person's set on first registration. Adding a wrapper equal to
            // one already stored leaves the set unchanged.
            _callbacks.GetOrAdd(key, _ => new ConcurrentDictionary<MessageCallbackSafeWrapper, byte>()).TryAdd(
                new MessageCallbackSafeWrapper(callback), 0);
            foreach (var connector in _personConnectionStateListeners)
            {
                connector.SetPersonOnline(databaseName, personId);
            }

            NotifyOnline(databaseName, personId);
        }

        public void UnregisterCallback(string databaseName, int personId, IMessageCallback callback)
        {
            // A fresh wrapper is built around the callback, so removal finds the stored entry only
            // when two wrappers of the same callback compare equal.
            RemoveCallback(databaseName, personId, new MessageCallbackSafeWrapper(callback));
            // Offline is broadcast only when the person has no callbacks left.
            if (!CheckIsOnline(databaseName, personId))
                NotifyOffline(databaseName, personId);
        }
        
        /// <summary>
        /// Returns without effect if the person or the callback is not registered. Only a removal
        /// that empties the set calls SetPersonOffline on the listeners, and the emptied set is
        /// left in the map.
        /// </summary>
        private void RemoveCallback(string databaseName, int personId, MessageCallbackSafeWrapper callback)
        {
            var key = (databaseName, personId);
            var result = _callbacks.TryGetValue(key, out var innerCallbacks);
            if (!result)
            {
                return;
            }

            result = innerCallbacks.TryRemove(callback, out var _);
            if (!result)
            {
                return;
            }

            if (innerCallbacks.IsEmpty)
            {
                foreach (var connector in _personConnectionStateListeners)
                {
                    connector.SetPersonOffline(databaseName, personId);
                }
                
            }
        }

        /// <summary>
        /// For each member, every callback of that member in this database gets the message, with
        /// the member's flag from membersList as IsNotifiable. The result lists members that still
        /// have at least one callback after failing ones are unregistered. Example: for {5: true,
        /// 7: false}, where person 5 has two callbacks and one fails and person 7 has none, the
        /// result is [5]. All work runs synchronously and the returned task is already completed.
        /// </summary>
        public Task<List<int>> SendMessageAsync(DMessage message, string databaseName, Dictionary<int, bool> membersList)
        {
            var membersIdList = new List<int>();

            foreach (var membersDictionaryItem in membersList)
            {
                var key = (databaseName, membersDictionaryItem.Key);
                var exist = _callbacks.TryGetValue(key, out var innerCallbacks);
                if (exist)
                {
                    foreach (var keyValue in innerCallbacks)
                    {
                        if (!keyValue.Key.NotifyMessageCreated(new NotifiableDMessage()
                                {Message = message, IsNotifiable = membersDictionaryItem.Value}))
                        {
                            // Removing while innerCallbacks is being enumerated is allowed by
                            // ConcurrentDictionary. If this was the member's last callback, the
                            // member is also broadcast as offline.
                            UnregisterCallback(key.databaseName, key.Item2, keyValue.Key.Callback);
                        }
                    }

                    if (!innerCallbacks.IsEmpty)
                    {
                        membersIdList.Add(membersDictionaryItem.Key);
                    }
                }
            }

            return Task.FromResult(membersIdList);
        }

        /// <summary>
        /// Типизирование сообщения
        /// данные типизирования не сохраняются в БД сервера сообщений и пересылаются всем клиентам приложения в сети
        /// с помощью обратного вызова через соединение установленное при подключении
        /// </summary>
        /// <param name="databaseName">название БД</param>
        /// <param name="chatId">идентификатор чата</param>
        /// <param name="personId">идентификатор персоны</param>
        /// <param name="personIdList">список персон, которые должны получить данные о типизировании сообщения</param>
        public void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList)
        {
            foreach (var person in personIdList)
            {
                var key = (databaseName, person);
                // The typing person is skipped so they never receive their own signal, and listed
                // persons with no callbacks are ignored.
                if (person != personId && _callbacks.TryGetValue(key, out var innerCallbacks))
                {
                    foreach (var keyValue in innerCallbacks)
                    {
                        if (!keyValue.Key.NotifyTypingMessage(chatId, personId))
                        {
                            UnregisterCallback(key.databaseName, key.person, keyValue.Key.Callback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every registered key and tells each other person of the same database, through all
        /// of their callbacks, that personId came online. The person themself is skipped. Failing
        /// callbacks are unregistered, which may in turn broadcast their owner as offline.
        /// </summary>
        public void NotifyOnline(string databaseName, int personId)
        {
            foreach (var key in _callbacks)
            {
                var (db, person) = key.Key;
                if (db != databaseName || person == personId)
                    continue;

                foreach (var innerCallback in key.Value)
                {
                    if (!innerCallback.Key.NotifyOnline(personId))
                        UnregisterCallback(databaseName, person, innerCallback.Key.Callback);
                }
            }
        }

        /// <summary>
        /// Works like NotifyOnline for going offline, with the same skipping and the same
        /// unregistering of failing callbacks.
        /// </summary>
        public void NotifyOffline(string databaseName, int personId)
        {
            foreach (var key in _callbacks)
            {
                var (db, person) = key.Key;
                if (db != databaseName || person == personId) 
                    continue;
                
                foreach (var innerCallback in key.Value)
                {
                    if (!innerCallback.Key.NotifyOffline(personId))
                        UnregisterCallback(databaseName, person, innerCallback.Key.Callback);
                }
            }
        }

        /// <summary>
        /// Returns false both when the person was never registered and when their set was emptied,
        /// since emptied sets remain in the map.
        /// </summary>
        public bool CheckIsOnline(string databaseName, int person)
        {
            var key = (databaseName, person);
            if (!_callbacks.TryGetValue(key, out var innerCallback))
            {
                return false;
            }

            return !innerCallback.IsEmpty;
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
