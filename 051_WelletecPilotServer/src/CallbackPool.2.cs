/*
 * Keeps a registry of client callbacks keyed by IServerCallback and fans server notifications out
 * to them on one background thread. A Notify call copies the registry's CallbackItems under the
 * _callbacks lock. It then queues one WorkItem per item under the _queue lock, and the worker
 * drains that queue in order. The two locks are taken one after the other and never nested. Stop
 * ends the worker by queuing a null item, and rule matches skip the queue and go straight to the
 * rules collection's callback.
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
    internal class CallbackPool : ICallbackPool, INotificationServiceRegistry, INotificationService, INotificationController
    {
        /// <summary>
        /// Registry of connected clients. It is guarded by locking the dictionary itself, and a key
        /// that is already present is never added again.
        /// </summary>
        private readonly Dictionary<IServerCallback, CallbackItem> _callbacks = new Dictionary<IServerCallback, CallbackItem>();
        /// <summary>
        /// Pending deliveries for the single worker thread, guarded by locking the queue. A null
        /// entry means stop.
        /// </summary>
        private readonly Queue<WorkItem> _queue = new Queue<WorkItem>();
        private readonly IRulesCollection _rulesCollection;
        private readonly Thread _thread;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CallbackPool));

        public CallbackPool(IRulesCollection rulesCollection)
        {
            _rulesCollection = rulesCollection;

            // A background thread, so it does not keep the process alive if Stop is never called.
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        private void Processing()
        {
            // The loop ends only when Dequeue returns the null sentinel that Stop queues.
            for (WorkItem item = Dequeue(); item != null; item = Dequeue())
            {
                try
                {
                    item.Execute();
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
                // Waiting in a loop rather than once means the thread rechecks the count after
                // every wakeup and never dequeues from an empty queue.
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }

                return _queue.Dequeue();
            }
        }

        public void Stop(bool cancel, bool wait)
        {
            lock (_queue)
            {
                // Cancelling drops all undelivered items. Without cancel, items queued before the
                // sentinel are still executed, and anything queued after it never runs.
                if (cancel)
                {
                    _queue.Clear();
                }

                _queue.Enqueue(null);
                Monitor.Pulse(_queue);
            }

            if (wait)
            {
                // Join blocks until the worker has reached the sentinel, so with wait=true and no
                // cancel, every earlier notification has been attempted when Stop returns.
                _thread.Join();
            }
        }

        public void RegisterCallback(string database, string login, string token, Guid sessionId, IServerCallback callback, List<UserSession> userSessions)
        {
            lock (_callbacks)
            {
                // A second registration of the same callback only moves it to the new database.
                // Login, token, session and user sessions keep their first values.
                if (_callbacks.TryGetValue(callback, out var item))
                {
                    item.Database = database;
                    return;
                }

                _callbacks.Add(callback, new CallbackItem(callback, database, login, token, sessionId, userSessions));
            }
        }

        public void UnregisterCallback(IServerCallback callback)
        {
            lock (_callbacks)
            {
                if (_callbacks.TryGetValue(callback, out var item))
                {
                    // Queued WorkItems hold the CallbackItem itself, not the dictionary entry, so
                    // the item is detached here as well as removed.
                    item.SetNullCallback();
                    _callbacks.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Runs at once on the caller's thread, unlike the by-login variant. Deliveries already
        /// queued still hold their CallbackItems. The database name is compared ignoring case.
        /// </summary>
        public void UnregisterClients(string database)
        {
            lock (_callbacks)
            {
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws.
                var forRemoveKeys = new List<IServerCallback>();
                foreach (var item in _callbacks)
                {
                    if (string.Compare(item.Value.Database, database, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        item.Value.SetNullCallback();
                        forRemoveKeys.Add(item.Key);
                    }
                }

                foreach (var forRemoveKey in forRemoveKeys)
                    _callbacks.Remove(forRemoveKey);
            }
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            // Runs on the worker thread, so notifications queued before this call are still
            // delivered to these sessions. Matches on database and login, both ignoring case.
            EnqueueAction(() =>
            {
                lock (_callbacks)
                {
                    var forRemoveKeys = new List<IServerCallback>();
                    foreach (var item in _callbacks)
                    {
                        if (string.Compare(item.Value.Database, databaseName, StringComparison.OrdinalIgnoreCase) == 0 &&
                            string.Compare(item.Value.Login, login, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            item.Value.SetNullCallback();
                            forRemoveKeys.Add(item.Key);
                        }
                    }

                    foreach (var forRemoveKey in forRemoveKeys)
                        _callbacks.Remove(forRemoveKey);
                }
            });
        }

        private void AddWorkItems(Action<CallbackItem> action)
        {
            List<CallbackItem> items;
            lock (_callbacks)
            {
                // The registry is copied so that the _callbacks lock is released before _queue is
                // taken. Clients registered after this point do not get this notification.
                items = _callbacks.Values.ToList();
            }

            lock (_queue)
            {
                foreach (CallbackItem cb in items)
                {
                    _queue.Enqueue(new WorkItem(action, cb));
                }

                // One Pulse is enough because only one thread waits on the queue. When there are
                // no callbacks, it wakes the worker for nothing.
                Monitor.Pulse(_queue);
            }
        }

        private void EnqueueAction(Action action)
        {
            lock (_queue)
            {
                // The item has a null CallbackItem, and the wrapper lambda ignores its argument.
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
                // The filter runs on the worker thread for each client. List.Contains uses the
                // default exact match, so unlike the by-login unregister, login case matters here.
                if (logins.Contains(item.Login))
                {
                    item.NotifyChangeset(database, settingsChange);
                }
            });
        }

        public void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data)
        {
            // Delivered synchronously on the caller's thread. When the rules collection returns
            // null for this rule and database, nothing happens.
            _rulesCollection.GetCallback(ruleId, database)?.NotifyChange(ruleId, data);
        }

        public NotificationCloseResult CloseSessionStreams(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public void CloseSessionStreams(string database)
        {
            UnregisterClients(database);
        }

        public void CloseSessionStreams(string databaseName, string login)
        {
            UnregisterClientByLogin(databaseName, login);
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
    }
}
