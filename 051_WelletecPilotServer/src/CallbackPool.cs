/*
 * Keeps the registry of connected client callbacks and delivers notifications to them on one
 * dedicated background thread. Each Notify call copies the registered items under the registry
 * lock, then enqueues one work item per item and pulses the worker. Delivery therefore runs
 * outside the registry lock and in enqueue order. The worker blocks in Dequeue until work arrives
 * and ends when it takes the null item that Stop enqueues. Unregistering nulls the item's callback
 * as well as removing it, so work already queued for that client does nothing. Rule matches skip
 * the queue and are delivered on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server
{
    class CallbackPool : ICallbackPool, INotificationServiceRegistry, INotificationService, INotificationController
    {
        private readonly IRulesCollection _rulesCollection;
        private readonly Thread _thread;
        /// <summary>
        /// Keyed by the callback object itself, so one callback has at most one item.
        /// </summary>
        private readonly Dictionary<IServerCallback, CallbackItem> _callbacks = new Dictionary<IServerCallback, CallbackItem>();
        private readonly Queue<WorkItem> _queue = new Queue<WorkItem>();
        private readonly ILog _logger = LogManager.GetLogger(typeof (CallbackPool));

        public CallbackPool(IRulesCollection rulesCollection)
        {
            _rulesCollection = rulesCollection;
            // A background thread does not keep the process alive. It starts at once and waits on
            // the empty queue.
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        void Processing()
        {
            // A null work item is the stop sentinel from Stop. ClosedCallbackException from a
            // client that has gone is dropped silently; any other exception is logged and the loop
            // moves on to the next item.
            for (var task = Dequeue(); task != null; task = Dequeue())
            {
                try
                {
                    task.Execute();
                }
                catch (ClosedCallbackException)
                {
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
        }

        private WorkItem Dequeue()
        {
            lock (_queue)
            {
                // A loop rather than a single if, so the count is checked again after every wakeup
                // before dequeuing.
                while (_queue.Count == 0)
                    Monitor.Wait(_queue);

                return _queue.Dequeue();
            }
        }

        public void Stop(bool cancel, bool wait)
        {
            lock (_queue)
            {
                // With cancel, pending notifications are discarded. Without it, the sentinel goes
                // after them, so everything already queued is delivered first.
                if (cancel)
                    _queue.Clear();
                _queue.Enqueue(null);
                Monitor.Pulse(_queue);
            }

            if (wait)
            {
                // Waits for the worker to reach the sentinel; with wait and no cancel, this blocks
                // until the backlog is drained.
                _thread.Join();
            }
        }

        public void RegisterCallback(string database, string login, string token, Guid sessionId, IServerCallback callback, List<UserSession> userSessions)
        {
            lock (_callbacks)
            {
                CallbackItem item;
                // Registering the same callback again only moves it to the new database. Login,
                // token, session id and user sessions keep their first values.
                if (_callbacks.TryGetValue(callback, out item))
                    item.Database = database;
                else
                    _callbacks.Add(callback, new CallbackItem(callback, database, login, token, sessionId, userSessions));
            }
        }

        public void UnregisterCallback(IServerCallback callback)
        {
            lock (_callbacks)
            {
                if (_callbacks.TryGetValue(callback, out CallbackItem item))
                {
                    item.SetNullCallback();
                    _callbacks.Remove(callback);
                }
            }
        }

        public void UnregisterClients(string database)
        {
            // Runs synchronously on the caller's thread, unlike UnregisterClientByLogin.
            lock (_callbacks)
            {
                // Keys are collected first and removed afterwards, because a Dictionary cannot be
                // modified while it is being enumerated.
                var keys = new List<IServerCallback>();
                foreach (KeyValuePair<IServerCallback, CallbackItem> pair in _callbacks)
                {
                    if (string.Compare(pair.Value.Database, database, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        pair.Value.SetNullCallback();
                        keys.Add(pair.Key);
                    }
                }
                foreach (IServerCallback key in keys)
                {
                    _callbacks.Remove(key);
                }
            }
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            // Queued as a work item, so notifications enqueued before this call still reach the
            // matching clients before they are removed. Both login and database must match,
            // ignoring case.
            EnqueueAction(() =>
            {
                lock (_callbacks)
                {
                    var keys = new List<IServerCallback>();
                    foreach (KeyValuePair<IServerCallback, CallbackItem> pair in _callbacks)
                    {
                        if (string.Compare(pair.Value.Login, login, StringComparison.OrdinalIgnoreCase) == 0 &&
                            string.Compare(pair.Value.Database, databaseName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            pair.Value.SetNullCallback();
                            keys.Add(pair.Key);
                        }
                    }
                    foreach (IServerCallback key in keys)
                    {
                        _callbacks.Remove(key);
                    }
                }
            });
        }

        private void AddWorkItems(Action<CallbackItem> action)
        {
            List<CallbackItem> callbackList;
            // The copy lets delivery run without holding the registry lock. A client registered
            // after this copy misses this notification; one unregistered afterwards still gets a
            // work item, but its callback is null.
            lock (_callbacks)
                callbackList = _callbacks.Values.ToList();

            lock (_queue)
            {
                // One work item per client: with three registered clients, a single changeset
                // becomes three queue entries, each filtered by database inside CallbackItem.
                foreach (CallbackItem callback in callbackList)
                    _queue.Enqueue(new WorkItem(action, callback));

                Monitor.Pulse(_queue);
            }
        }

        private void EnqueueAction(Action action)
        {
            lock (_queue)
            {
                // The item argument is null here; the wrapper lambda ignores it and runs the plain
                // action.
                _queue.Enqueue(new WorkItem(x => action(), null));
                Monitor.Pulse(_queue);
            }
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
            AddWorkItems(item => item.NotifyChangeset(database, changeset));
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            AddWorkItems(item => item.NotifyChangeset(database, changeset));
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            AddWorkItems(item => item.NotifyChangeset(database, changeset));
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            AddWorkItems(item => item.NotifyChangeset(database, changeset));
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            AddWorkItems(item => item.NotifyCustomNotification(database, name, tokenFilter, data));
        }

        public void NotifySettingsChangeset(string database, List<string> logins, DSettingsChange settingsChange)
        {
            AddWorkItems(item =>
            {
                // Only clients whose login is in the list get the setting change, and then only if
                // their database also matches.
                if (logins.Contains(item.Login))
                    item.NotifyChangeset(database, settingsChange);
            });
        }


        public void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data)
        {
            // Bypasses the worker queue: the rule's callback is looked up and called on the
            // caller's thread. Nothing happens when no callback is found for that rule and
            // database.
            var callback = _rulesCollection.GetCallback(ruleId, database);
            if (callback == null) return;

            callback.NotifyChange(ruleId, data);
        }


        private class WorkItem
        {
            private readonly Action<CallbackItem> _action;
            private readonly CallbackItem _callback;

            public WorkItem(Action<CallbackItem> action, CallbackItem callback)
            {
                _action = action;
                _callback = callback;
            }

            public void Execute()
            {
                _action(_callback);
            }
        }

        public NotificationCloseResult CloseSessionStreams(Guid sessionId)
        {   
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closing by database, or by database and login, is handled by the unregister methods
        /// above.
        /// </summary>
        public void CloseSessionStreams(string database)
        {
            UnregisterClients(database);
        }

        public void CloseSessionStreams(string databaseName, string login)
        {
            UnregisterClientByLogin(databaseName, login);
        }
    }
}
