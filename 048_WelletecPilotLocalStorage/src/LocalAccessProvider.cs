/*
 * Tracks objects whose context parents have not yet been processed, and raises access-change
 * notifications as objects arrive. UpdateObject records which context ids an object still waits
 * for, and releases earlier objects whose last awaited id is this one. It then compares stored
 * access, parent and top-secret state. AwaitingMap holds the waiting relation in both directions,
 * so releasing by a loaded id needs no scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class LocalAccessProvider : ContextAwareInheritableAccessStorage
    {
        private readonly IDataProvider _provider;
        private readonly IDataProviderListener _listener;
        private readonly InMemoryInheritableAccessDataStorage _storage;
        private readonly TopSecretPropertyChangeHandler _topSecrets = new TopSecretPropertyChangeHandler();
        private readonly ParentPropertyChangeHandler _parentsUpdater = new ParentPropertyChangeHandler();
        private readonly AwaitingMap _awaitingMap = new AwaitingMap();

        public LocalAccessProvider(IDataProvider provider, IDataProviderListener listener) 
            : this(provider, listener, new InMemoryInheritableAccessDataStorage())
        {
        }

        private LocalAccessProvider(IDataProvider provider, IDataProviderListener listener, InMemoryInheritableAccessDataStorage storage) 
            : base(storage)
        {
            _provider = provider;
            _listener = listener;
            _storage = storage;
        }

        /// <summary>
        /// Returns false when some context id is not yet updated. The list holds the released
        /// waiters followed by the still-missing context ids, for the caller to process. Example: A
        /// has context {P, Q} and only P is updated, so A waits on Q and gets (false, [Q]); a later
        /// UpdateObject(Q) returns A among its released ids.
        /// </summary>
        public (bool dependenciesUpdated, IReadOnlyList<Guid> dependencies) UpdateObject(INObject obj)
        {
            var dependenciesUpdated = true;
            var release = _awaitingMap.ReleaseAwaiting(obj.Id);
            var dependencies = obj.Context.Where(contextId => !_parentsUpdater.IsUpdated(contextId)).AsHashSet();
            var total = new List<Guid>(release.Count + dependencies.Count);
            total.AddRange(release);
            total.AddRange(dependencies);

            if (dependencies.Any())
            {
                dependenciesUpdated = false;
                _awaitingMap.AddToAwaiting(obj.Id, dependencies);
            }

            // The in-memory storage returns an already completed task, so blocking here does not
            // wait.
            var accessRecords = _storage.LoadAsync(obj.Id).GetAwaiter().GetResult();
            var accessUpdated = CalcInheritableAccessUpdated(obj.Id, accessRecords, obj.Access, out var _);
            var parentUpdated = _parentsUpdater.IsCalcParentIdUpdated(obj, out var isInitial);
            var topSecretsChanged = _topSecrets.IsCalcSecretInfoUpdated(obj);
            // All three checks run before this test, so each handler records the object's current
            // state even when no notification follows. An object's first pass (isInitial) never
            // notifies.
            if ((accessUpdated || parentUpdated || topSecretsChanged) && !isInitial)
            {
                _listener.NotifyInheritableAccessChanged(obj.Id);
                _provider.ReloadForbiddenObjects();
            }

            return (dependenciesUpdated, total);
        }
    }

    /// <summary>
    /// Plain dictionaries: one maps an object to the ids it still waits for, the other maps an
    /// awaited id to the objects waiting on it.
    /// </summary>
    class AwaitingMap
    {
        private readonly Dictionary<Guid, HashSet<Guid>> _objToAwaiting = new Dictionary<Guid, HashSet<Guid>>();
        private readonly Dictionary<Guid, HashSet<Guid>> _awaitingInverted = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>
        /// Removes loadedId from each waiter's set and returns only the waiters whose set became
        /// empty. Example: A waits on {P, Q}; releasing P returns nothing, and releasing Q then
        /// returns [A].
        /// </summary>
        public IReadOnlyList<Guid> ReleaseAwaiting(Guid loadedId)
        {
            var release = new List<Guid>();
            if (_awaitingInverted.TryGetValue(loadedId, out var awaitingObjects))
            {
                foreach (var id in awaitingObjects)
                {
                    if (_objToAwaiting.TryGetValue(id, out var ids))
                    {
                        ids.Remove(loadedId);
                        if (!ids.Any())
                        {
                            _objToAwaiting.Remove(id);
                            release.Add(id);
                        }
                    }
                }
                _awaitingInverted.Remove(loadedId);
            }

            return release;
        }

        public void AddToAwaiting(Guid objId, HashSet<Guid> awaitingIds)
        {
            // Stores the caller's set itself, which ReleaseAwaiting later shrinks in place.
            _objToAwaiting[objId] = awaitingIds;
            foreach (var id in awaitingIds)
            {
                if (!_awaitingInverted.TryGetValue(id, out var dependencies))
                {
                    dependencies = new HashSet<Guid>();
                    _awaitingInverted[id] = dependencies;
                }

                dependencies.Add(objId);
            }
        }
    }
}
