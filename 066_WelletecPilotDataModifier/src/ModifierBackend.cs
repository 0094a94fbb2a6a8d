/*
 * Presents a backend's objects with pending changes from registered providers laid over them. An
 * object read goes through GetChangeAsync, which gathers the change held for that id by each
 * provider. It loads the stored object unless one of those changes is a creation, then applies the
 * collected changes to it. Everything else passes straight to the wrapped backend, and the
 * synchronous methods block on their async counterparts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class ModifierBackend : IChangesProvidingBackend
    {
        private readonly IModifierBackend _backend;
        private readonly List<IProvideChanges> _registry = new List<IProvideChanges>();

        public ModifierBackend(IModifierBackend backend)
        {
            _backend = backend;
        }

        public void Register(IProvideChanges provideChanges)
        {
            // Providers are consulted in registration order, which is also the order in which
            // their changes reach ApplyTo; duplicates are not filtered.
            _registry.Add(provideChanges);
        }

        public INObject GetObject(Guid id)
        {
            return GetObjectAsync(id).GetAwaiter().GetResult();
        }

        public async Task<INObject> GetObjectAsync(Guid id)
        {
            var change = await GetChangeAsync(id);
            // The object returned is the change's New side, which is the source with all pending
            // changes applied.
            return change.New;
        }

        public IObjectSecurity GetObjectSecurity()
        {
            return _backend.GetObjectSecurity();
        }

        public INChange GetChange(Guid id)
        {
            return GetChangeAsync(id).GetAwaiter().GetResult();
        }

        public async Task<INChange> GetChangeAsync(Guid id)
        {
            var changes = new List<INChange>();
            var historyItemId = Guid.Empty;
            var isCreating = false;
            foreach (var provideChanges in _registry)
            {
                INChange change;
                if (provideChanges.Changes.TryGetValue(id, out change))
                {
                    // The first non-empty HistoryItemId in registration order wins; for providers
                    // giving empty and then X, the result carries X.
                    if (change.HistoryItemId != Guid.Empty && historyItemId == Guid.Empty)
                        historyItemId = change.HistoryItemId;
                    // A change with no Old value marks the object as newly created, so the stored
                    // object is not read and the changes are applied to a null source.
                    if (change.Old == null)
                        isCreating = true;
                    changes.Add(change);
                }
            }
            var source = isCreating ? null : await _backend.GetObjectAsync(id);
            // The returned change pairs the stored object with the modified copy and the chosen
            // history item id.
            return DChange.NChange(source, source.ApplyTo(changes), historyItemId);
        }

        /// <summary>
        /// A new aggregated view is built on each access and is handed GetChange, so its entries
        /// are computed from the providers as they stand then.
        /// </summary>
        public IReadOnlyDictionary<Guid, INChange> Changes => new AggregatedChangesView(_registry, GetChange);

        public Guid GetDatabaseId()
        {
            return _backend.GetDatabaseId();
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _backend.GetTypes();
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            return _backend.GetUserStates();
        }

        public INPerson CurrentPerson()
        {
            return _backend.CurrentPerson();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _backend.GetPeople();
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _backend.GetOrganisationUnits();
        }

        public INMetadata GetMetadata()
        {
            return _backend.GetMetadata();
        }

        public IFileStorageHandler GetFileStorageHandler()
        {
            return _backend.GetFileStorageHandler();
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return _backend.GetSubscribers(obj);
        }

        public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            return _backend.GetSubscribersAsync(obj);
        }

        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            var objects = new List<INObject>();
            foreach (var id in ids)
            {
                // An id that neither the backend nor a provider holds is left out, as the
                // server's DatabaseBackend.GetObjects leaves it out.
                var obj = GetObject(id);
                if (obj != null)
                    objects.Add(obj);
            }
            return objects;
        }
    }
}
