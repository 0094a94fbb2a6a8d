/*
 * Keeps one PersonNotifier for each database name and person id and forwards registration,
 * unregistration and notification calls to it. Every public call runs under a single async lock,
 * so looking up or creating a notifier and the call forwarded to it never overlap with another
 * such call. All notifiers share one notifier queue, which the public constructor creates and the
 * internal one accepts from outside. Database names match regardless of case, so the same person
 * reached under differently cased names uses one notifier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class PersonNotifierRegistry : IPersonNotifierRegistry, IPersonNotifier, IAsyncDisposable
    {
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly INotifierQueue _queue;
        private readonly IDatabaseProvider _databaseProvider;
        /// <summary>
        /// Entries are added on demand and not removed here; a notifier left with no callbacks
        /// stays in place and goes on storing notifications.
        /// </summary>
        private readonly Dictionary<(string database, int person), PersonNotifier> _notifiers = new Dictionary<(string database, int person), PersonNotifier>(new IgnoreDatabaseNameCaseComparer());
        private readonly AsyncLock _notifiersLock = new AsyncLock();

        public PersonNotifierRegistry(IDatabaseLogicFactory databaseLogicFactory, IDatabaseProvider databaseProvider) 
            : this(databaseLogicFactory, new NotifierQueue(), databaseProvider)
        {

        }

        internal PersonNotifierRegistry(IDatabaseLogicFactory databaseLogicFactory, INotifierQueue queue, IDatabaseProvider databaseProvider)
        {
            _databaseLogicFactory = databaseLogicFactory;
            _queue = queue;
            _databaseProvider = databaseProvider;
        }

        public async Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (await _notifiersLock.LockAsync())
            {
                // The notifier is created on demand, so a first connection builds it, and its
                // first callback then queues the resend of stored notifications.
                var notifier = GetOrCreateNotifier(databaseName, personId);
                await notifier.RegisterCallbackAsync(callback);
            }
        }

        public async Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (await _notifiersLock.LockAsync())
            {
                // Unregistering never creates a notifier; a pair that is not known is ignored.
                var notifier = GetExistingNotifier(databaseName, personId);
                if (notifier != null)
                    await notifier.UnregisterCallbackAsync(callback);
            }
        }

        public async Task UnregisterPersonAsync(string databaseName, int personId)
        {
            using (await _notifiersLock.LockAsync())
            {
                var notifier = GetExistingNotifier(databaseName, personId);
                if (notifier != null)
                    await notifier.UnregisterAllAsync();
            }
        }

        public async Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset)
        {
            using (await _notifiersLock.LockAsync())
            {
                // Notifying a person who has no notifier yet creates one with no callbacks, so the
                // notification is queued for storage.
                var notifier = GetOrCreateNotifier(databaseName, personId);
                await notifier.NotifyAsync(changeset);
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
            if (_notifiers.TryGetValue(key, out var notifier))
                return notifier;
            return null;
        }

        public async ValueTask DisposeAsync()
        {
            // The notifiers save their unsent notifications first; disposing the queue afterwards
            // runs what is still queued, such as pending stores, and then stops its thread.
            foreach (var n in _notifiers.Values)
            {
                await n.UnregisterAllAsync();
            }

            _queue.Dispose();
        }

        private class IgnoreDatabaseNameCaseComparer : IEqualityComparer<(string database, int person)>
        {
            public bool Equals((string database, int person) x, (string database, int person) y)
            {
                // Equality and hashing both use invariant-culture, case-insensitive rules, so keys
                // that are equal here also hash alike; for example, "Main" and "MAIN" with the
                // same person id are one key.
                return string.Compare(x.database, y.database, System.StringComparison.InvariantCultureIgnoreCase) == 0 && x.person == y.person;
            }

            public int GetHashCode((string database, int person) obj)
            {
                unchecked
                {
                    // A null database name hashes as 0.
                    var hashCode = (obj.database != null ? System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.database) : 0);
                    // Example: a name hash of 2 and person 5 give 2 * 397 = 794, and 794 ^ 5 =
                    // 799.
                    hashCode = (hashCode * 397) ^ obj.person;
                    return hashCode;
                }
            }
        }
    }
}
