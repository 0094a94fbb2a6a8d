/*
 * Keeps an in-memory copy of server metadata, people and organisation units, plus derived maps of
 * people by position and by login. The constructor loads people and organisation units eagerly and
 * then builds the position map from both. Metadata and user states load lazily. Change handlers
 * merge incoming records into the dictionaries, keeping the later LastChange, and advance per-kind
 * watermarks. They then feed the shared position cache, which republishes the position map when it
 * reports changes. The async internal handlers use those watermarks to fetch only newer changes,
 * and metadata version bumps reset every metadata-derived cache and notify listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.Server
{
    internal class MetadataStorage : IMetadataStorage
    {
        /// <summary>
        /// Loaded through RawReader on first access. ResetMetadata clears it, so the next access
        /// reloads.
        /// </summary>
        private readonly ResettableLazyAsync<INMetadata> _metadata;
        /// <summary>
        /// Rebuilt from scratch in ResetPeopleByPositions and updated one record at a time by the
        /// change handlers, which first hand it the current dictionaries through SetCurrentData.
        /// </summary>
        private readonly IPeopleByPositionsCache _peopleByPositionsCache = new PeopleByPositionsCache();
        private readonly List<IMetadataChangedListener> _metadataChangedListeners = new List<IMetadataChangedListener>();
        private readonly ServerTypesCache _typesCache;
        private readonly ICachingLayer _cachingLayer;

        /// <summary>
        /// These dictionaries are replaced wholesale by the Reset methods but mutated in place by
        /// the change handlers, so readers holding the exposed reference see later incremental
        /// updates.
        /// </summary>
        private ConcurrentDictionary<int, INPerson> _people;
        private ConcurrentDictionary<int, INOrganisationUnit> _organisationUnits;
        private ConcurrentDictionary<int, INPerson> _peopleByPositions;
        private ConcurrentDictionary<string, List<INPerson>> _peopleByLogin;
        /// <summary>
        /// Keyed by each user state's Id formatted with the "N" format string; it derives from the
        /// metadata, so ResetMetadata clears it too.
        /// </summary>
        private readonly ResettableLazyAsync<IReadOnlyDictionary<string, INUserState>> _userStatesByIds;

        private INChangeset _lastChangeset;
        /// <summary>
        /// Watermarks holding the highest LastChange applied so far; they are read and written with
        /// Interlocked because async handlers compare against them.
        /// </summary>
        private long _lastPeopleChangeId;
        private long _lastOrgUnitsChangeId;

        private IPeopleChangedListener _peopleChangedListener;

        /// <summary>
        /// Blocks the caller until the lazy load finishes.
        /// </summary>
        public INMetadata Metadata => _metadata.Value.GetAwaiter().GetResult();
        public IReadOnlyDictionary<int, INPerson> People => _people;
        public IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits => _organisationUnits;
        public IReadOnlyDictionary<int, INPerson> PeopleByPositions => _peopleByPositions;
        public IReadOnlyDictionary<string, List<INPerson>> PeopleByLogin => _peopleByLogin;
        public IReadOnlyDictionary<string, INUserState> UserStatesByIds => _userStatesByIds.Value.GetAwaiter().GetResult();

        public MetadataStorage(ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;

            _metadata = new ResettableLazyAsync<INMetadata>(async () => await _cachingLayer.RawReader.LoadMetadataAsync());

            _typesCache = new ServerTypesCache(_metadata);

            // The constructor blocks on each load. ResetPeopleByPositions must run after
            // ResetPeople and ResetOrganisationUnits because it reads both dictionaries.
            _lastChangeset = _cachingLayer.GetLastChangesetAsync().GetAwaiter().GetResult();
            ResetPeople();
            ResetOrganisationUnits();
            ResetPeopleByPositions();
            _userStatesByIds = new ResettableLazyAsync<IReadOnlyDictionary<string, INUserState>>(async () =>
                (await _metadata.Value).UserStates.ToDictionary(x => x.Id.ToString("N"), x => x));
        }

        public long GetLastPeopleChangeId() => Interlocked.Read(ref _lastPeopleChangeId);
        public long GetLastOrgUnitsChangeId() => Interlocked.Read(ref _lastOrgUnitsChangeId);

        private void ResetPeopleByPositions()
        {
            // The full rebuild leaves out deleted units before handing the set to the cache.
            _peopleByPositionsCache.Update(_organisationUnits.Where(ou => !ou.Value.IsDeleted).ToDictionary(x => x.Key, x => x.Value), _people);

            _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
        }

        private void ResetOrganisationUnits()
        {
            _organisationUnits = new ConcurrentDictionary<int, INOrganisationUnit>(_cachingLayer.RawReader.LoadOrganisationUnitsAsync().GetAwaiter().GetResult().ToDictionary(x => x.Id, x => (INOrganisationUnit)x));
            Interlocked.Exchange(ref _lastOrgUnitsChangeId, _organisationUnits.MaxOrDefault(ou => ou.LastChange));
        }

        private void ResetPeople()
        {
            var people = _cachingLayer.RawReader.LoadPeopleAsync().GetAwaiter().GetResult();
            _people = new ConcurrentDictionary<int, INPerson>(people.ToDictionary(x => x.Id, x => (INPerson)x));

            // Grouping and the dictionary both ignore case, so "Alice" and "alice" share one list,
            // and a list may hold several people with the same login.
            _peopleByLogin = new ConcurrentDictionary<string, List<INPerson>>(people.GroupBy(p => p.Login, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.Cast<INPerson>().ToList()), StringComparer.OrdinalIgnoreCase);
            
            Interlocked.Exchange(ref _lastPeopleChangeId, _people.MaxOrDefault(p => p.LastChange));
        }

        public IServerTypesCache TypesCache => _typesCache;

        public void OnMetadataChanged(INMetadata metadata)
        {
            OnMetadataVersionChanged(metadata.Version);
        }

        protected void OnMetadataVersionChanged(long version)
        {
            // Skip the reload only when a loaded value is already at or past the incoming version.
            // For example, loaded 5 with incoming 5 returns, while incoming 6 resets. If nothing
            // has loaded yet, the reset runs anyway.
            if (_metadata.IsValueCreated)
            {
                var currentMetadata = _metadata.Value.GetAwaiter().GetResult();
                if (currentMetadata?.Version >= version)
                {
                    return;
                }
            }

            ResetMetadata();
            // Reading Metadata forces the reload now, so every listener receives the fresh object;
            // listeners run synchronously in the order they were added.
            var metadata = Metadata;
            _metadataChangedListeners.ForEach(x => x.OnMetadataChanged(metadata));
        }
        public void OnPeopleChanged(IReadOnlyList<INPerson> changedPeople)
        {
            if (changedPeople == null || !changedPeople.Any())
            {
                throw new ArgumentException("changedPeople collection must contain elements");
            }

            // _people is mutated in place here. The login map then receives only the records that
            // were accepted, not the whole batch.
            UpdatePeopleIfNewer(changedPeople, _people, out var updatedPeople, out var peopleWithUpdatedPositions);
            UpdatePeopleByLogin(updatedPeople, _peopleByLogin);

            // Guarded because Max throws on an empty list, which happens when every record in the
            // batch was older than the stored one.
            if (updatedPeople.Any())
            {
                InterlockedEx.TryUpdateIfGreater(ref _lastPeopleChangeId, updatedPeople.Max(p => p.LastChange), out _);
            }

            // The cache must see the already-merged dictionaries before the per-person updates
            // run.
            _peopleByPositionsCache.SetCurrentData(_organisationUnits, _people);
            foreach (var person in peopleWithUpdatedPositions)
            {
                _peopleByPositionsCache.Update(person);
            }

            if (_peopleByPositionsCache.HasChanges)
            {
                _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
            }

            // The listener gets only accepted records, which may be an empty list.
            _peopleChangedListener?.OnPeopleChanged(updatedPeople);
        }

        public void OnOrganisationUnitsChanged(IReadOnlyList<INOrganisationUnit> changedOrgUnits)
        {
            if (changedOrgUnits == null || !changedOrgUnits.Any())
            {
                throw new ArgumentException("changedOrgUnits collection must contain elements");
            }

            // This returns newly added units and existing units whose position-related fields
            // changed. The watermark advances from every stored unit in the batch.
            var updatedOrgUnits = UpdateOrgUnitIfNewer(changedOrgUnits, _organisationUnits);

            // The indexer cannot miss, because the merge above inserts every new id. A rejected
            // older record contributes the newer stored LastChange. For example, if incoming unit
            // 7 is at 10 and stored unit 7 is at 12, the result is 12.
            InterlockedEx.TryUpdateIfGreater(ref _lastOrgUnitsChangeId, changedOrgUnits.Max(ou => _organisationUnits[ou.Id].LastChange), out _);

            _peopleByPositionsCache.SetCurrentData(_organisationUnits, _people);
            foreach (var orgUnit in updatedOrgUnits)
            {
                _peopleByPositionsCache.Update(orgUnit);
            }

            if (_peopleByPositionsCache.HasChanges)
            {
                _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
            }
        }

        protected async Task OnOrganisationUnitsChangedInternalAsync(long lastChangeId)
        {
            var lastLocalChangeId = Interlocked.Read(ref _lastOrgUnitsChangeId);
            // When the notified id is newer, changes are fetched from the local watermark. For
            // example, local 40 and notified 45 loads changes using 40, while notified 40 returns.
            if (lastLocalChangeId >= lastChangeId)
            {
                return;
            }

            OnOrganisationUnitsChanged(await _cachingLayer.RawReader.LoadOrganisationUnitsChangedAsync(lastLocalChangeId));
        }

        protected async Task OnPeopleChangedInternalAsync(long lastChangeId)
        {
            var lastLocalChangeId = Interlocked.Read(ref _lastPeopleChangeId);
            if (lastLocalChangeId >= lastChangeId)
            {
                return;
            }

            OnPeopleChanged(await _cachingLayer.RawReader.LoadPeopleChangedAsync(lastLocalChangeId));
        }

        private static IReadOnlyList<INOrganisationUnit> UpdateOrgUnitIfNewer(IReadOnlyList<INOrganisationUnit> changed, IDictionary<int, INOrganisationUnit> stored)
        {
            var updatedOrgUnits = new List<INOrganisationUnit>();
            foreach (var orgUnit in changed)
            {
                // Ties count as newer, so a record with an equal LastChange replaces the stored
                // one.
                if (!stored.TryGetValue(orgUnit.Id, out var old) || old.LastChange <= orgUnit.LastChange)
                {
                    stored[orgUnit.Id] = orgUnit;
                    // New units are always reported. Existing units are reported only when a field
                    // that affects positions differs.
                    if (old == null || OrgUnitHasPositionRelatedChanges(old, orgUnit))
                    {
                        updatedOrgUnits.Add(orgUnit);
                    }
                }
            }

            return updatedOrgUnits;
        }

        private static void UpdatePeopleByLogin(IReadOnlyList<INPerson> changed, IDictionary<string, List<INPerson>> stored)
        {
            foreach (var person in changed)
            {
                // Iterates a snapshot so keys can be removed during the loop. It drops this person
                // from lists under any other login and deletes lists left empty.
                foreach (var entry in stored.ToList())
                {
                    if (entry.Value.RemoveAll(x => x.Id == person.Id && !string.Equals(x.Login, person.Login, StringComparison.OrdinalIgnoreCase)) > 0 && entry.Value.Count == 0)
                        stored.Remove(entry.Key);
                }

                // The Login key is taken from the new record. If a person's login changes, the
                // entry under the previous login is removed above.
                if (stored.TryGetValue(person.Login, out var existPersons))
                {
                    var existPerson = existPersons.FirstOrDefault(x => x.Id == person.Id);
                    if (existPerson != null)
                    {
                        // Within the same login list, an older incoming record leaves the stored
                        // one in place.
                        if (existPerson.LastChange <= person.LastChange)
                        {
                            existPersons.Remove(existPerson);
                            existPersons.Add(person);
                        }
                    }
                    else
                    {
                        existPersons.Add(person);
                    }
                }
                else
                {
                    stored[person.Login] = new List<INPerson>() { person };
                }
            }
        }

        private static void UpdatePeopleIfNewer(IReadOnlyList<INPerson> changed, IDictionary<int, INPerson> stored, out List<INPerson> updatedPeople, out List<INPerson> peopleWithUpdatedPositions)
        {
            updatedPeople = new List<INPerson>();
            peopleWithUpdatedPositions = new List<INPerson>();
            foreach (var person in changed)
            {
                // Uses the same tie rule as the organisation unit merge.
                if (!stored.TryGetValue(person.Id, out var old) || old.LastChange <= person.LastChange)
                {
                    stored[person.Id] = person;
                    updatedPeople.Add(person);
                    // A person seen for the first time goes only into updatedPeople, because old
                    // is null.
                    if (old != null && PersonHasPositionRelatedChanges(old, person))
                    {
                        peopleWithUpdatedPositions.Add(person);
                    }
                }
            }
        }

        private static bool OrgUnitHasPositionRelatedChanges(INOrganisationUnit oldOrgUnit, INOrganisationUnit newOrgUnit)
        {
            // SequenceEqual is order-sensitive, so reordering the vice persons or children counts
            // as a change.
            return oldOrgUnit.IsDeleted != newOrgUnit.IsDeleted ||
                   oldOrgUnit.Person != newOrgUnit.Person ||
                   !oldOrgUnit.VicePersons.SequenceEqual(newOrgUnit.VicePersons) ||
                   !oldOrgUnit.PermanentVicePersons.SequenceEqual(newOrgUnit.PermanentVicePersons) ||
                   !oldOrgUnit.Children.SequenceEqual(newOrgUnit.Children);
        }

        private static bool PersonHasPositionRelatedChanges(INPerson oldPerson, INPerson newPerson)
        {
            // Inactivity, positions and groups are the fields treated as affecting position
            // lookups.
            return newPerson.IsInactive != oldPerson.IsInactive ||
                   !newPerson.Positions.SequenceEqual(oldPerson.Positions) ||
                   !newPerson.Groups.SequenceEqual(oldPerson.Groups);
        }

        public void OnLastChangesetChanged(INChangeset changeset)
        {
            // Only a changeset with a strictly higher Id replaces the stored one. The first
            // changeset is accepted when none is held.
            if (_lastChangeset != null && _lastChangeset.Id >= changeset.Id)
            {
                return;
            }

            _lastChangeset = changeset;
        }

        public void AddMetadataChangedListener(IMetadataChangedListener listener)
        {
            _metadataChangedListeners.Add(listener);
        }

        public void SetPeopleChangedListener(IPeopleChangedListener listener)
        {
            _peopleChangedListener = listener;
        }

        public void Dispose()
        {
            // Only detaches listeners; the cached dictionaries and metadata stay in place.
            _metadataChangedListeners.Clear();
            _peopleChangedListener = null;
        }

        private void ResetMetadata()
        {
            // The types cache and user states are built from metadata, so both are cleared with it
            // to avoid serving data from an old version.
            _metadata.Reset();
            _typesCache.Reset();
            _userStatesByIds.Reset();
        }
    }
}
