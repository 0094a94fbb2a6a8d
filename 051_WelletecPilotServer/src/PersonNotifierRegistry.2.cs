/*
 * Keeps one PersonNotifier per database name and person id, all sharing one notifier queue, and
 * routes register, unregister and notify calls to them. Every public call except DisposeAsync runs
 * under one async lock, so those calls never overlap. Register and notify create a notifier on
 * first use, while unregistering an unknown key does nothing, and no entry is removed from the
 * dictionary. Disposal saves the pending notifications of each notifier and then disposes the
 * queue, which waits for its thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class PersonNotifierRegistry: IPersonNotifierRegistry, IPersonNotifier, IAsyncDisposable
    {
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly INotifierQueue _queue;
        private readonly IDatabaseProvider _databaseProvider;

        /// <summary>
        /// This constructor creates its own queue, which DisposeAsync disposes; the internal one
        /// takes a queue from the caller.
        /// </summary>
        public PersonNotifierRegistry(IDatabaseLogicFactory databaseLogicFactory, IDatabaseProvider databaseProvider)
            :this(databaseLogicFactory, new NotifierQueue(), databaseProvider)
        {
        }

        /// <summary>
        /// Keys match when names are equal ignoring case under the invariant culture and the ids
        /// are equal, e.g. ("Main", 5) and ("MAIN", 5) share one notifier.
        /// </summary>
        private class IgnoreDatabaseNameCaseComparer : IEqualityComparer<(string, int)>
        {
            public bool Equals((string, int) x, (string, int) y)
            {
                return string.Compare(x.Item1, y.Item1, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                       x.Item2 == y.Item2;
            }

            public int GetHashCode((string, int) obj)
            {
                // Uses the same case-insensitive comparer as Equals so equal keys hash alike. A
                // null name counts as 0, which is multiplied by 397 and XORed with the id.
                return ((obj.Item1 != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Item1) : 0) * 397) ^ obj.Item2;
            }
        }

        private readonly Dictionary<(string, int), PersonNotifier> _notifiers = new (new IgnoreDatabaseNameCaseComparer());
        private readonly AsyncLock _notifiersLock = new AsyncLock();

        internal PersonNotifierRegistry(IDatabaseLogicFactory databaseLogicFactory, INotifierQueue queue, IDatabaseProvider databaseProvider)
        {
            _databaseLogicFactory = databaseLogicFactory;
            _queue = queue;
            _databaseProvider = databaseProvider;
        }

        public async Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (var _ = await _notifiersLock.LockAsync())
            {
                await GetOrCreateNotifier(databaseName, personId).RegisterCallbackAsync(callback);
            }
        }

        public async Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (var _ = await _notifiersLock.LockAsync())
            {
                var notifier = GetExistingNotifier(databaseName, personId);
                if (notifier != null)
                {
                    await notifier.UnregisterCallbackAsync(callback);
                }
            }
        }

        public async Task UnregisterPersonAsync(string databaseName, int personId)
        {
            using (var _ = await _notifiersLock.LockAsync())
            {
                var notifier = GetExistingNotifier(databaseName, personId);
                if (notifier != null)
                {
                    await notifier.UnregisterAllAsync();
                }
            }
        }

        public async Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset)
        {
            using (var _ = await _notifiersLock.LockAsync())
            {
                // A notifier is created even for a person with no callbacks, so the notification
                // is saved to the database for later delivery.
                await GetOrCreateNotifier(databaseName, personId).NotifyAsync(changeset);
            }
        }

        private PersonNotifier GetOrCreateNotifier(string databaseName, int personId)
        {
            var key = (databaseName, personId);
            if (!_notifiers.TryGetValue(key, out var notifier))
            {
                notifier = new PersonNotifier(personId, _databaseProvider, _databaseLogicFactory, _queue, databaseName);
                _notifiers[key] = notifier;
            }
            return notifier;
        }

        private PersonNotifier GetExistingNotifier(string databaseName, int personId)
        {
            var key = (databaseName, personId);
            return _notifiers.TryGetValue(key, out var notifier) ? notifier : null;
        }

        public async ValueTask DisposeAsync()
        {
            // Runs without the async lock, so calls made during disposal are not held back.
            foreach (var notifier in _notifiers.Values)
            {
                await notifier.UnregisterAllAsync();
            }
            _queue.Dispose();
        }
    }
}
