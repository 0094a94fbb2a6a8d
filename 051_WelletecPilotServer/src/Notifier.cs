/*
 * Keeps one PersonNotifier for each pair of database name and person id, with the name compared
 * without regard to case. Registering, unregistering and notifying all take one async lock, look
 * up that person's notifier and hand the call to it. Registering and notifying create the notifier
 * on demand, while unregistering only looks up an existing one. Rule matches bypass the map and go
 * to whatever callback the rules collection holds. All person notifiers share one queue, which is
 * disposed last.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    internal class Notifier : INotifier
    {
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IRulesCollection _rulesCollection;
        /// <summary>
        /// The custom comparer makes ("Main", 7) and ("MAIN", 7) the same entry.
        /// </summary>
        private readonly Dictionary<(string, int), PersonNotifier> _notifiers = new Dictionary<(string, int), PersonNotifier>(new IgnoreDatabaseNameCaseComparer());
        /// <summary>
        /// The lock is held across the awaited per-person call, so these operations run one at a
        /// time for every person, not just for the same one.
        /// </summary>
        private readonly AsyncLock _notifiersLock = new AsyncLock();
        private readonly INotifierQueue _queue;
        private readonly IDatabaseProvider _databaseProvider;

        /// <summary>
        /// The public constructor supplies a fresh NotifierQueue, and the internal overload lets a
        /// queue be passed in.
        /// </summary>
        public Notifier(IDatabaseLogicFactory databaseLogicFactory, IRulesCollection rulesCollection, IDatabaseProvider databaseProvider)
            : this(databaseLogicFactory, rulesCollection, new NotifierQueue(), databaseProvider) {}

        internal Notifier(IDatabaseLogicFactory databaseLogicFactory, IRulesCollection rulesCollection, INotifierQueue queue, IDatabaseProvider databaseProvider)
        {
            _databaseLogicFactory = databaseLogicFactory;
            _rulesCollection = rulesCollection;
            _queue = queue;
            _databaseProvider = databaseProvider;
        }

        public async Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (await _notifiersLock.LockAsync())
            {
                var notifier = GetOrCreateNotifier(databaseName, personId);
                await notifier.RegisterCallbackAsync(callback);
            }
        }

        public async Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            using (await _notifiersLock.LockAsync())
            {
                // Unregistering for a pair never seen does nothing and does not create a notifier.
                // An existing entry stays in the map afterwards and is reused later.
                var notifier = GetExistingNotifier(databaseName, personId);
                if (notifier != null)
                {
                    await notifier.UnregisterCallbackAsync(callback);
                }
            }
        }

        public async Task UnregisterPersonAsync(string databaseName, int personId)
        {
            using (await _notifiersLock.LockAsync())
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
            using (await _notifiersLock.LockAsync())
            {
                // A notifier is created even when no callback has been registered for this person
                // yet.
                var notifier = GetOrCreateNotifier(databaseName, personId);
                await notifier.NotifyAsync(changeset);
            }
        }

        public void NotifyRuleMatched(Guid databaseId, Guid ruleId, DChangesetData data)
        {
            // The callback is found by rule id and database id. A null result means nothing is
            // listening, and the change is not delivered.
            var callbackId = _rulesCollection.GetCallback(ruleId, databaseId);
            callbackId?.NotifyChange(ruleId, data);
        }

        /// <summary>
        /// This method does no locking itself, and every caller holds _notifiersLock around it.
        /// </summary>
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
            {
                return notifier;
            }
            return null;
        }

        public async ValueTask DisposeAsync()
        {
            // Each person's callbacks are unregistered before the queue they were all built with
            // is disposed.
            foreach (var notifier in _notifiers.Values)
            {
                await notifier.UnregisterAllAsync();
            }
            _queue.Dispose();
        }

        private class IgnoreDatabaseNameCaseComparer: IEqualityComparer<(string, int)>
        {
            public bool Equals((string, int) x, (string, int) y)
            {
                // string.Compare treats two null names as equal, so null names match each other.
                return string.Compare(x.Item1, y.Item1, StringComparison.InvariantCultureIgnoreCase) == 0 && x.Item2 == y.Item2;
            }

            public int GetHashCode((string, int) obj)
            {
                // This uses the same ignore-case comparer as Equals, so keys that compare equal
                // hash equal. A null name contributes 0, so (null, 5) hashes to 0 * 397 ^ 5 = 5.
                return (obj.Item1 != null ? System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Item1) : 0) * 397 ^ obj.Item2;
            }
        }
    }
}
