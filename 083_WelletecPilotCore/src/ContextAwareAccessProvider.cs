using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Works out the access records of an object: its own records plus the inheritable records of
    /// the ancestors listed in its Context. An ancestor changed in the changeset being checked
    /// gives the inheritable records of its new version; any other ancestor gives what the
    /// storage holds for it. Past the secret parent only records inherited by the whole subtree
    /// pass, unless ignoreSecretInfo is set (the same rule as ContextAwareInheritableAccessStorage).
    /// </summary>
    public class ContextAwareAccessProvider : Welletec.Pilot.DataModifier.IAccessProvider
    {
        private readonly IInheritableAccessDataStorage _storage;

        public ContextAwareAccessProvider(IInheritableAccessDataStorage storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public async Task<IReadOnlyCollection<AccessRecord>> LoadAccessAsync(INObject obj,
            IReadOnlyDictionary<Guid, INChange> changesById,
            bool ignoreSecretInfo = false)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            List<AccessRecord> result = null;
            var secretParentId = obj.SecretInfo.SecretParentId;
            var checkSecretId = obj.Id == secretParentId;
            for (var i = obj.Context.Count - 1; i >= 0; i--)
            {
                var key = obj.Context[i];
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

                // Set after the lookup, so the secret parent's own inheritable records pass
                // unfiltered.
                if (key == secretParentId)
                    checkSecretId = true;
            }

            if (result == null)
                return obj.Access;

            result.AddRange(obj.Access);
            return result;
        }

        /// <summary>
        /// Stores the object's inheritable records in place of the old ones and returns whether
        /// they changed. An empty set is never stored, so clearing it counts as a change.
        /// </summary>
        protected bool CalcInheritableAccessUpdated(Guid objectId, IReadOnlyList<AccessRecord> oldInheritableRecords,
            IEnumerable<AccessRecord> access, out List<AccessRecord> newInheritableRecords)
        {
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

            _storage.SetValue(objectId, newInheritableRecords);
            return !newInheritableRecords.SequenceEqual(oldInheritableRecords);
        }
    }
}
