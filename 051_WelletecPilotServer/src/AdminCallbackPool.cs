/*
 * Delivers admin notifications to registered callbacks on one background thread. Callbacks are
 * grouped by database name, and the empty-string key holds server-wide subscribers. Each
 * notification copies the matching set under a lock and queues one action per callback. The worker
 * runs the queued actions in order. Stop closes the queue: with cancel the worker exits before its
 * next action, and otherwise it finishes what is already queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using log4net;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    internal class AdminCallbackPool : IAdminCallbackPool, IAdminNotificationService
    {
        /// <summary>
        /// Keys ignore case, so "Main" and "main" share one set, and a second registration of the
        /// same callback in a set is ignored.
        /// </summary>
        private readonly Dictionary<string, HashSet<IServerAdminCallback>> _callbacks = new Dictionary<string, HashSet<IServerAdminCallback>>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Thread _thread;
        /// <summary>
        /// Stop sets this flag, and the worker checks it before running each queued action, so any
        /// actions still queued are dropped.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// The queue has no bound, so adding a notification never blocks the caller.
        /// </summary>
        private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();

        public AdminCallbackPool()
        {
            // The empty key is created here, so the server-wide RegisterCallback and
            // Notify(string.Empty, ...) can rely on it existing.
            _callbacks.Add(string.Empty, new HashSet<IServerAdminCallback>());
            // A background thread does not keep the process alive if Stop is never called.
            _thread = new Thread(Processing){IsBackground = true, Name = GetType().Name};
            _thread.Start();
        }

        private void Processing()
        {
            // This blocks until an item arrives, and the loop ends once CompleteAdding has been
            // called and the queue is empty.
            foreach (var action in _actions.GetConsumingEnumerable())
            {
                if (_isCancelled)
                    return;

                try
                {
                    action.Invoke();
                }
                catch (ClosedCallbackException)
                { }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(AdminCallbackPool)).Error(ex);
                }
            }
        }

        /// <summary>
        /// After CompleteAdding, Enqueue drops new notifications; with wait and no cancel, Join
        /// returns only after every queued action has run.
        /// </summary>
        public void Stop(bool cancel, bool wait)
        {
            _isCancelled = cancel;
            _actions.CompleteAdding();
            if (wait)
                _thread.Join();
        }

        #region Register/Unregister admin
        public void RegisterCallback(string database, IServerAdminCallback callback)
        {
            lock (_callbacks)
            {
                HashSet<IServerAdminCallback> callbacksHash;
                if (!_callbacks.TryGetValue(database, out callbacksHash))
                {
                    callbacksHash = new HashSet<IServerAdminCallback>();
                    _callbacks[database] = callbacksHash;
                }
                callbacksHash.Add(callback);
            }
        }

        public void RegisterCallback(IServerAdminCallback callback)
        {
            lock (_callbacks)
            {
                _callbacks[string.Empty].Add(callback);
            }
        }

        /// <summary>
        /// A callback may be registered under several databases and the server-wide key, so it is
        /// removed from every set.
        /// </summary>
        public void UnregisterCallback(IServerAdminCallback callback)
        {
            lock (_callbacks)
            {
                foreach (var hashSet in _callbacks.Values)
                {
                    hashSet.Remove(callback);
                }
            }
        }

        #endregion

        #region notifications

        public void NotifyChangeset(DatabaseChangeset changeset)
        {
            // Only server-wide subscribers receive this, not the callbacks registered for a
            // specific database.
            Notify(string.Empty, (db, c) => c.NotifyDatabaseChanged(changeset));
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            Notify(database, (db, c) => c.NotifyPersonChanged(db, changeset));
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            Notify(database, (db, c) => c.NotifyDMetadataChanged(db, changeset));
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            Notify(database, (db, c) => c.NotifyOrganisationUnitChanged(db, changeset));
        }

        public void NotifySessions(int licenseType, int licenseCount, int sessionsCount, Guid licenseId)
        {
            Notify(string.Empty, (db, c) => c.NotifySessionsFromServer(licenseType, licenseCount, sessionsCount, licenseId));
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            Notify(string.Empty, (db, c) => c.NotifyIndexingStateChanged(databaseName, percent));
        }

        public void NotifyLicenseListChanged()
        {
            Notify(string.Empty, (db, c) => c.NotifyLicenseChanged());
        }

        public void NotifyReservations()
        {
            Notify(string.Empty, (db, c) => c.NotifyReservationsChanged());
        }

        private void Notify(string database, Action<string, IServerAdminCallback> notification)
        {
            // A null key would make TryGetValue throw, so a null database is skipped without
            // notifying anyone.
            if (database == null) return;

            List<IServerAdminCallback> callbacks;
            lock (_callbacks)
            {
                HashSet<IServerAdminCallback> adminCallbacks;
                if (!_callbacks.TryGetValue(database, out adminCallbacks))
                    return;
                // The copy is taken under the lock, so callbacks can register or unregister while
                // delivery runs outside the lock.
                callbacks = adminCallbacks.ToList();
            }
            foreach (var callback in callbacks)
            {
                // Each callback gets its own queued action, so an exception from one callback does
                // not stop delivery to the others.
                Enqueue(() => notification(database, callback));
            }
        }

        #endregion

        private void Enqueue(Action action)
        {
            if (_actions.IsAddingCompleted)
                return;
            _actions.Add(action);
        }
    }
}
