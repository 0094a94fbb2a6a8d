/*
 * Builds an object's effective access list by adding its own records to the inheritable records
 * stored for each key in its Context. It also keeps that store current when an object's records
 * change. LoadAccess runs under the read side of a ReaderWriterLockSlim, and both
 * CalcInheritableAccessUpdated overloads run under the write side, so a store update never
 * interleaves with a locked read. LoadAccessAsync takes no lock. In every result, stored records
 * come first, in order from the last Context key to the first, and the object's own records come
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class ContextAwareInheritableAccessStorage : IInheritableAccessStorage, Welletec.Pilot.DataModifier.IAccessProvider
    {
        /// <summary>
        /// For each object id, holds only the records that are inheritable; a null load result is
        /// how the update methods tell a first store from a change.
        /// </summary>
        private readonly IInheritableAccessDataStorage _storage;
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public ContextAwareInheritableAccessStorage(IInheritableAccessDataStorage storage)
        {
            _storage = storage;
        }

        public virtual IReadOnlyCollection<AccessRecord> LoadAccess(INObject obj, bool ignoreSecretInfo = false)
        {
            try
            {
                _lock.EnterReadLock();
                List<AccessRecord> result = null;
                var secretParentId = obj.SecretInfo.SecretParentId;
                // An object that is its own secret parent has its ancestors filtered from the
                // first key onward.
                var checkSecretId = obj.Id == secretParentId;
                // Walks Context from last to first. After the secret parent's key is passed, later
                // entries give only records with Inheritance InheritWholeSubtree, unless
                // ignoreSecretInfo is set.
                for (int i = obj.Context.Count - 1; i >= 0; i--)
                {
                    var key = obj.Context[i];
                    // The storage gives null for an object with no stored records.
                    var access = _storage.LoadAsync(key).GetAwaiter().GetResult();
                    if (access != null)
                    {
                        if (result == null)
                            result = new List<AccessRecord>();

                        // Once checkSecretId is set, a record with any Inheritance other than
                        // InheritWholeSubtree is dropped. In every case, only IsInheritable
                        // records are kept.
                        var subAccess =
                            (checkSecretId && !ignoreSecretInfo ? access.Where(x => x.Access.Inheritance == AccessInheritance.InheritWholeSubtree) : access)
                            .Where(x => x.Access.IsInheritable);
                        result.AddRange(subAccess);
                    }

                    // The flag is set after this key's records are taken, so the secret parent's
                    // own inheritable records pass unfiltered.
                    if (key == secretParentId)
                        checkSecretId = true;
                }

                // When no key had stored records, the object's own collection is returned as it
                // is, without being wrapped in a new list.
                if (result == null)
                    return obj.Access;

                result.AddRange(obj.Access);
                return result;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// LoadAccess's rule, with an ancestor changed in the changeset being checked giving the
        /// inheritable records of its new version.
        /// </summary>
        public async Task<IReadOnlyCollection<AccessRecord>> LoadAccessAsync(INObject obj,
            IReadOnlyDictionary<Guid, INChange> changesById, bool ignoreSecretInfo = false)
        {
            List<AccessRecord> result = null;
            var secretParentId = obj.SecretInfo.SecretParentId;
            var checkSecretId = obj.Id == secretParentId;
            for (var i = obj.Context.Count - 1; i >= 0; i--)
            {
                var key = obj.Context[i];
                // A changed ancestor with a non-null New supplies its inheritable records from
                // that version instead of from storage. A change whose New is null falls back to
                // the stored records.
                var access = changesById != null && changesById.TryGetValue(key, out var change) && change?.New != null
                    ? change.New.Access.Where(x => x.Access.IsInheritable).ToList()
                    : await _storage.LoadAsync(key);
                if (access != null)
                {
                    if (result == null)
                        result = new List<AccessRecord>();

                    var subAccess =
                        (checkSecretId && !ignoreSecretInfo ? access.Where(x => x.Access.Inheritance == AccessInheritance.InheritWholeSubtree) : access)
                        .Where(x => x.Access.IsInheritable);
                    result.AddRange(subAccess);
                }

                if (key == secretParentId)
                    checkSecretId = true;
            }

            if (result == null)
                return obj.Access;

            result.AddRange(obj.Access);
            return result;
        }

        /// <summary>
        /// The same, for an object whose old records the caller holds.
        /// </summary>
        protected bool CalcInheritableAccessUpdated(Guid objectId, IReadOnlyList<AccessRecord> oldInheritableRecords,
            IEnumerable<AccessRecord> access, out List<AccessRecord> newInheritableRecords)
        {
            // Returns whether the stored records changed. No old and no new records gives false
            // with nothing written. No new records removes the entry and gives true. Otherwise the
            // list is stored and compared in order, so the same records in another order count as
            // changed.
            try
            {
                _lock.EnterWriteLock();
                newInheritableRecords = access.Where(x => x.Access.IsInheritable).ToList();
                if (oldInheritableRecords == null)
                {
                    if (!newInheritableRecords.Any())
                        return false;

                    _storage.SetValue(objectId, newInheritableRecords);
                    return true;
                }

                if (!newInheritableRecords.Any())
                {
                    _storage.Remove(objectId);
                    return true;
                }

                // The list is written before the comparison, so the entry is rewritten even when
                // the method returns false.
                _storage.SetValue(objectId, newInheritableRecords);
                return !newInheritableRecords.SequenceEqual(oldInheritableRecords);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        protected bool CalcInheritableAccessUpdated(INObject obj, out List<AccessRecord> newInheritableRecords)
        {
            try
            {
                _lock.EnterWriteLock();
                newInheritableRecords = obj.Access.Where(x => x.Access.IsInheritable).ToList();
                // The old records are read under the same write lock as the write that follows, so
                // no other locked call in this class sees a state between the two.
                var oldInheritableRecords = _storage.LoadAsync(obj.Id).GetAwaiter().GetResult();
                if (oldInheritableRecords == null)
                {
                    if (!newInheritableRecords.Any())
                    {
                        return false;
                    }

                    _storage.SetValue(obj.Id, newInheritableRecords);
                    return true;
                }

                if (!newInheritableRecords.Any())
                {
                    _storage.Remove(obj.Id);
                    return true;
                }

                _storage.SetValue(obj.Id, newInheritableRecords);
                return !newInheritableRecords.SequenceEqual(oldInheritableRecords);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
