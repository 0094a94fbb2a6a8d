/*
 * Fans admin notifications out to registered callbacks on one background thread. Callbacks are
 * grouped by database name, and the empty-string key holds server-wide subscribers. Each Notify
 * call copies the target set under a lock and queues one action per callback on a blocking
 * collection. A single thread runs the queued actions in the order they were added, so the caller
 * never waits on a client. Stop ends intake, can drop the queued actions that remain, and can wait
 * for the thread to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using log4net;
namespace Welletec.Pilot.Server
{
    internal class AdminCallbackPool : IAdminCallbackPool, IAdminNotificationService
    {
        /// <summary>
        /// Keys compare case-insensitively. All reads and writes lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, HashSet<IServerAdminCallback>> _callbacks = 
            new Dictionary<string, HashSet<IServerAdminCallback>>(StringComparer.InvariantCultureIgnoreCase);

        private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>(); 
        private readonly Thread _thread;
        private bool _isCancelled;

        public AdminCallbackPool()
        {
            // Created up front so the server-wide RegisterCallback can index this entry directly
            // and server-wide notifications always find a set.
            _callbacks.Add(string.Empty, new HashSet<IServerAdminCallback>());
            // Background thread, so it does not keep the process alive on shutdown.
            _thread = new Thread(Processing) {IsBackground = true, Name = GetType().Name};
            _thread.Start();
        }

        void Processing()
        {
            // Blocks while the queue is empty and ends once CompleteAdding has been called and the
            // queue is drained.
            foreach (var action in _actions.GetConsumingEnumerable())
            {
                // Checked before each action, so after Stop with cancel set, the queued actions
                // that remain are skipped.
                if (_isCancelled)
                    return;

                try
                {
                    action();
                }
                catch (ClosedCallbackException)
                {
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(AdminCallbackPool)).Error(ex);
                }
            }
        }

        public void Stop(bool cancel, bool wait)
        {
            _isCancelled = cancel;
            _actions.CompleteAdding();
            if (wait)
            {
                _thread.Join();
            }
        }

        public void RegisterCallback(string database, IServerAdminCallback callback)
        {
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(database, out var list))
                {
                    list = new HashSet<IServerAdminCallback>();
                    _callbacks[database] = list;
                }

                list.Add(callback);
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
        /// Removes the callback from every database set, including the server-wide one. Empty sets
        /// stay in the dictionary.
        /// </summary>
        public void UnregisterCallback(IServerAdminCallback callback)
        {
            lock (_callbacks)
            {
                foreach (var pair in _callbacks.Values)
                {
                    pair.Remove(callback);
                }
            }
        }

        public void NotifyChangeset(DatabaseChangeset changeset)
        {
            // Server-wide notifications reach only the empty-key set. A callback registered only
            // under a database name does not get them.
            Notify(string.Empty, (db, c) => c.NotifyDatabaseChanged(changeset));
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            // The database lookup ignores case, so "Main" reaches callbacks registered under
            // "main".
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
            if (database == null)
                return;

            List<IServerAdminCallback> list;
            lock (_callbacks)
            {
                // Nothing is sent for a database that has no registered callbacks.
                if (!_callbacks.TryGetValue(database, out var pool))
                    return;

                // The set is copied under the lock, so callbacks can register or unregister while
                // actions are queued. A callback removed after this copy can still get the action
                // already queued for it.
                list = pool.ToList();
            }

            foreach (var callback in list)
            {
                // Each callback gets its own action, so an exception in one does not skip the
                // others.
                Enqueue(() => notification(database, callback));
            }
        }

        private void Enqueue(Action action)
        {
            // After Stop, new notifications are dropped.
            if (_actions.IsAddingCompleted)
            {
                return;
            }
            _actions.Add(action);
        }
    }
}
