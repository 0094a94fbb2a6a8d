/*
 * Keeps an in-memory copy of a database's metadata, people and organisation units, plus a derived
 * map of people by position, so callers can read them without going back to storage. The
 * constructor loads everything through the caching layer's raw reader, and change notifications
 * then feed in deltas. People and unit deltas are merged record by record using LastChange. The
 * position map is recalculated only for records whose position-related fields changed. Metadata,
 * the types cache and user states sit behind resettable lazies that are reset together when a
 * newer metadata version arrives, and listeners are told afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;
using IMetadataChangedListener = Welletec.Pilot.DataModifier.IMetadataChangedListener;

namespace Welletec.Pilot.Server
{
    internal class MetadataStorage : IMetadataStorage
    {
        private readonly ICachingLayer _cachingLayer;
        /// <summary>
        /// Loaded on first access and reloaded after Reset; the types cache and the user-state map
        /// read from this same instance, so all three follow it.
        /// </summary>
        private readonly ResettableLazyAsync<INMetadata> _metadata;
        private readonly ServerTypesCache _typesCache;

        private readonly IPeopleByPositionsCache _peopleByPositionsCache = new PeopleByPositionsCache();
        private ConcurrentDictionary<int, INPerson> _people;
        private ConcurrentDictionary<int, INOrganisationUnit> _organisationUnits;
        /// <summary>
        /// Replaced with a new dictionary rather than edited in place whenever the position cache
        /// reports changes; a caller holding the reference returned by PeopleByPositions keeps the
        /// earlier snapshot.
        /// </summary>
        private ConcurrentDictionary<int, INPerson> _peopleByPositions;
        /// <summary>
        /// Keyed case-insensitively; one list can hold several people who share a login.
        /// </summary>
        private ConcurrentDictionary<string, List<INPerson>> _peopleByLogin;
        private readonly ResettableLazyAsync<IReadOnlyDictionary<string, INUserState>> _userStatesByIds;
        private readonly List<IMetadataChangedListener> _metadataChangedListeners = new List<IMetadataChangedListener>();

        private INChangeset _lastChangeset;
        /// <summary>
        /// Highest LastChange among the people held in memory; delta loads ask the reader for
        /// changes after this value.
        /// </summary>
        private long _lastPeopleChangeId;
        private long _lastOrgUnitsChangeId;
        private IPeopleChangedListener _peopleChangedListener;

        /// <summary>
        /// Blocks the calling thread until metadata is loaded, both the first time and after a
        /// reset.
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

            // Blocks during construction until the caching layer returns the last changeset.
            _lastChangeset = cachingLayer.GetLastChangesetAsync().GetAwaiter().GetResult();

            // Order matters: ResetPeopleByPositions reads both _people and _organisationUnits, so
            // they must be filled first, or its Where call would get a null dictionary.
            ResetPeople();
            ResetOrganisationUnits();
            ResetPeopleByPositions();

            _userStatesByIds = new ResettableLazyAsync<IReadOnlyDictionary<string, INUserState>>(async () =>
            {
                var metadata = await _metadata.Value;
                // Keys are each state's Id written with the "N" format string, so lookups must use
                // that same format.
                return metadata.UserStates.ToDictionary(x => x.Id.ToString("N"), x => x);
            });
        }

        public long GetLastPeopleChangeId()
        {
            return Interlocked.Read(ref _lastPeopleChangeId);
        }

        public long GetLastOrgUnitsChangeId()
        {
            return Interlocked.Read(ref _lastOrgUnitsChangeId);
        }

        private void ResetPeopleByPositions()
        {
            // Deleted units are left out of the position calculation, although _organisationUnits
            // still keeps them.
            var orgUnits = _organisationUnits.Where(ou => !ou.Value.IsDeleted).ToDictionary(x => x.Key, x => x.Value);
            _peopleByPositionsCache.Update(orgUnits, _people);
            _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
        }

        private void ResetOrganisationUnits()
        {
            _organisationUnits = new ConcurrentDictionary<int, INOrganisationUnit>(_cachingLayer.RawReader.LoadOrganisationUnitsAsync().GetAwaiter().GetResult().ToDictionary(x => x.Id, x => (INOrganisationUnit)x));
            // The highest LastChange of all loaded units, deleted ones included, becomes the
            // starting point for later delta loads.
            Interlocked.Exchange(ref _lastOrgUnitsChangeId, _organisationUnits.MaxOrDefault(ou => ou.LastChange));
        }

        private void ResetPeople()
        {
            var people = _cachingLayer.RawReader.LoadPeopleAsync().GetAwaiter().GetResult();
            _people = new ConcurrentDictionary<int, INPerson>(people.ToDictionary(x => x.Id, x => (INPerson)x));
            // Both the grouping and the dictionary ignore case, so logins "Ivanov" and "ivanov"
            // share one list and either spelling finds it.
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
            // Skips when the loaded version is already at least the incoming one: with 12 loaded,
            // an incoming 12 returns and an incoming 13 reloads. If nothing has been loaded yet,
            // the reset still happens.
            if (_metadata.IsValueCreated && _metadata.Value.GetAwaiter().GetResult()?.Version >= version)
                return;

            ResetMetadata();

            // Reading Metadata here loads the new version at once, so every listener receives the
            // same object.
            var metadata = Metadata;
            _metadataChangedListeners.ForEach(x => x.OnMetadataChanged(metadata));
        }

        public void OnPeopleChanged(IReadOnlyList<INPerson> changedPeople)
        {
            if (changedPeople == null || !changedPeople.Any())
                throw new ArgumentException("changedPeople collection must contain elements");

            // Merges into _people. updatedPeople gets each accepted record;
            // peopleWithUpdatedPositions gets only previously known people whose position fields
            // changed.
            UpdatePeopleIfNewer(changedPeople, _people, out var updatedPeople, out var peopleWithUpdatedPositions);

            // Only accepted records reach the login index, so a stale record skipped above cannot
            // displace a newer one there.
            UpdatePeopleByLogin(updatedPeople, _peopleByLogin);

            //  Из списка changedPeople уже удалены записи, которые пришли в результате синхронизации по сети
            //  но оказались старее тех данных,  существующих в памяти. updatedPeople содержит только 
            //  данные, которые реально есть в памяти
            if (updatedPeople.Any())
                InterlockedEx.TryUpdateIfGreater(ref _lastPeopleChangeId, updatedPeople.Max(p => p.LastChange), out _);

            // Gives the cache the current non-deleted units and people before applying per-person
            // updates; the snapshot is rebuilt only when those updates produced changes.
            _peopleByPositionsCache.SetCurrentData(_organisationUnits.Where(ou => !ou.Value.IsDeleted).ToDictionary(x => x.Key, x => x.Value), _people);
            foreach (var changedPerson in peopleWithUpdatedPositions)
            {
                _peopleByPositionsCache.Update(changedPerson);
            }
            if (_peopleByPositionsCache.HasChanges)
            {
                _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
            }

            // The listener sees only accepted records, not the whole incoming list.
            _peopleChangedListener?.OnPeopleChanged(updatedPeople);
        }

        public void OnOrganisationUnitsChanged(IReadOnlyList<INOrganisationUnit> changedOrgUnits)
        {
            if (changedOrgUnits == null || !changedOrgUnits.Any())
                throw new ArgumentException("changedOrgUnits collection must contain elements");

            // The result lists new units and previously known units whose position-related fields
            // changed.
            var updatedOrgUnits = UpdateOrgUnitIfNewer(changedOrgUnits, _organisationUnits);

            if (changedOrgUnits.Any())
            {
                // The change id is taken from every received unit, including any that
                // UpdateOrgUnitIfNewer skipped as older than the stored copy.
                InterlockedEx.TryUpdateIfGreater(ref _lastOrgUnitsChangeId, changedOrgUnits.Max(p => p.LastChange), out _);
            }

            // Same recalculation as in the people path, but driven by new units and by units whose
            // position fields changed.
            _peopleByPositionsCache.SetCurrentData(_organisationUnits.Where(ou => !ou.Value.IsDeleted).ToDictionary(x => x.Key, x => x.Value), _people);
            foreach (var updatedOrgUnit in updatedOrgUnits)
            {
                _peopleByPositionsCache.Update(updatedOrgUnit);
            }

            if (_peopleByPositionsCache.HasChanges)
            {
                _peopleByPositions = new ConcurrentDictionary<int, INPerson>(_peopleByPositionsCache.GetPeopleByPositions());
            }
        }

        protected async Task OnOrganisationUnitsChangedInternalAsync(long lastChangeId)
        {
            var current = Interlocked.Read(ref _lastOrgUnitsChangeId);
            // Nothing to do when memory already covers lastChangeId: with 100 stored, a
            // notification of 100 returns, while one of 105 loads all units changed after 100.
            if (current >= lastChangeId)
                return;

            // The merge goes through OnOrganisationUnitsChanged, which throws ArgumentException if
            // the reader returns an empty list.
            var changedOrgUnits = await _cachingLayer.RawReader.LoadOrganisationUnitsChangedAsync(current);
            OnOrganisationUnitsChanged(changedOrgUnits);
        }

        protected async Task OnPeopleChangedInternalAsync(long lastChangeId)
        {
            var current = Interlocked.Read(ref _lastPeopleChangeId);
            // Same rule as for units: only a lastChangeId above the stored one triggers a load of
            // people changed after the stored value.
            if (current >= lastChangeId)
                return;

            var changedPeople = await _cachingLayer.RawReader.LoadPeopleChangedAsync(current);
            OnPeopleChanged(changedPeople);
        }

        private static IReadOnlyList<INOrganisationUnit> UpdateOrgUnitIfNewer(IReadOnlyList<INOrganisationUnit> changed, IDictionary<int, INOrganisationUnit> stored)
        {
            var orgUnitsWithUpdatedPositions = new List<INOrganisationUnit>();
            foreach (var newOrgUnit in changed)
            {
                stored.TryGetValue(newOrgUnit.Id, out var oldOrgUnit);

                // Strictly older incoming records are dropped, and an equal LastChange replaces
                // the stored copy: with 5 stored, an incoming 5 replaces it and an incoming 4 is
                // skipped.
                if (oldOrgUnit != null && oldOrgUnit.LastChange > newOrgUnit.LastChange)
                    continue;

                stored[newOrgUnit.Id] = newOrgUnit;

                // A unit not seen before always counts as a position change.
                if (oldOrgUnit == null || OrgUnitHasPositionRelatedChanges(oldOrgUnit, newOrgUnit))
                    orgUnitsWithUpdatedPositions.Add(newOrgUnit);
            }

            return orgUnitsWithUpdatedPositions;
        }

        private static void UpdatePeopleByLogin(IReadOnlyList<INPerson> changed, IDictionary<string, List<INPerson>> stored)
        {
            foreach (var person in changed)
            {
                // Iterates over a copy of the entries so that emptied lists can be removed inside
                // the loop. Removes this person from any list under a different login, which
                // handles renames: person 7 moving from "ivanov" to "petrov" leaves the "ivanov"
                // list, and that list is dropped if it becomes empty.
                foreach (var entry in stored.ToList())
                {
                    if (entry.Value.RemoveAll(x => x.Id == person.Id && !string.Equals(x.Login, person.Login, StringComparison.OrdinalIgnoreCase)) > 0 && entry.Value.Count == 0)
                        stored.Remove(entry.Key);
                }

                if (stored.TryGetValue(person.Login, out var existingPeople))
                {
                    var oldPerson = existingPeople.FirstOrDefault(x => x.Id == person.Id);
                    if (oldPerson != null)
                    {
                        // Keeps the stored entry when it is newer than the incoming one.
                        if (oldPerson.LastChange > person.LastChange)
                        {
                            continue;
                        }

                        existingPeople.Remove(oldPerson);
                        existingPeople.Add(person);
                    }
                    else
                    {
                        existingPeople.Add(person);
                    }
                    
                }
                else
                {
                    // The first person with this login creates the list.
                    stored[person.Login] = new List<INPerson> { person };
                }
            }
        }

        private static void UpdatePeopleIfNewer(IReadOnlyList<INPerson> changed, IDictionary<int, INPerson> stored, out List<INPerson> updatedPeople, out List<INPerson> peopleWithUpdatedPositions)
        {
            updatedPeople = new List<INPerson>();
            peopleWithUpdatedPositions = new List<INPerson>();

            foreach (var newPerson in changed)
            {
                stored.TryGetValue(newPerson.Id, out var oldPerson);

                // Same rule as for units: an equal LastChange replaces the stored copy.
                if (oldPerson != null && oldPerson.LastChange > newPerson.LastChange)
                    continue;

                stored[newPerson.Id] = newPerson;
                updatedPeople.Add(newPerson);

                // Unlike units, a person not seen before goes into updatedPeople but not into
                // peopleWithUpdatedPositions.
                if (oldPerson != null && PersonHasPositionRelatedChanges(oldPerson, newPerson))
                    peopleWithUpdatedPositions.Add(newPerson);
            }
        }

        private static bool OrgUnitHasPositionRelatedChanges(INOrganisationUnit oldOrgUnit, INOrganisationUnit newOrgUnit)
        {
            // True when the deletion state, Person, either vice list or Children differ.
            // SequenceEqual is order-sensitive, so the same members in another order also count as
            // a change.
            return !(oldOrgUnit.IsDeleted == newOrgUnit.IsDeleted && oldOrgUnit.Person == newOrgUnit.Person &&
                     oldOrgUnit.VicePersons.SequenceEqual(newOrgUnit.VicePersons) &&
                     oldOrgUnit.PermanentVicePersons.SequenceEqual(newOrgUnit.PermanentVicePersons)) ||
                   !oldOrgUnit.Children.SequenceEqual(newOrgUnit.Children);
        }

        private static bool PersonHasPositionRelatedChanges(INPerson oldPerson, INPerson newPerson)
        {
            // True when IsInactive, Positions or Groups differ; order matters for both lists.
            return !(newPerson.IsInactive == oldPerson.IsInactive && newPerson.Positions.SequenceEqual(oldPerson.Positions)) || !newPerson.Groups.SequenceEqual(oldPerson.Groups);
        }

        public void OnLastChangesetChanged(INChangeset changeset)
        {
            // Accepts any changeset while none is held; after that, only a strictly larger Id
            // replaces it.
            if (_lastChangeset != null && _lastChangeset.Id >= changeset.Id)
                return;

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

        public virtual void Dispose()
        {
            // Drops listener references so that later changes no longer reach them.
            _metadataChangedListeners.Clear();
            _peopleChangedListener = null;
        }

        private void ResetMetadata()
        {
            // All three are reset together, so the types cache and user states are rebuilt from
            // the reloaded metadata.
            _metadata.Reset();
            _typesCache.Reset();
            _userStatesByIds.Reset();
        }
    }

    /// <summary>
    /// Routes Redis callbacks for changesets, metadata, people and organisation units into the base
    /// class's update handlers; the other notification kinds are ignored.
    /// </summary>
    internal class RedisMetadataStorage : MetadataStorage, RedisConnector.IRedisCallbackListener
    {
        private readonly IDisposable _redisCallbackSubscription;
        public RedisMetadataStorage(ICachingLayer cachingLayer, RedisConnector.IRedisDatabaseManager redisManager)
            : base(cachingLayer)
        {
            // The subscription starts only after the base constructor has loaded all data.
            _redisCallbackSubscription = redisManager.Subscribe(this);
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            OnLastChangesetChanged(data);
            return Task.CompletedTask;
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
            OnMetadataVersionChanged(data.Version);
        }

        /// <summary>
        /// Only LastChangeId is used; the changed records are read from storage.
        /// </summary>
        public async Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            await OnOrganisationUnitsChangedInternalAsync(data.LastChangeId);
        }

        public async Task OnPeopleChangedAsync(PersonChangeset data)
        {
            await OnPeopleChangedInternalAsync(data.LastChangeId);
        }

        public void OnNotification(RedisConnector.Dto.RedisNotificationData data)
        {
        }

        public void OnCustomNotification(RedisConnector.Dto.RedisCustomNotificationData data)
        {
        }

        public void OnRuleMatched(RedisConnector.Dto.RedisRuleData data)
        {
        }

        public void OnSettingsChangeNotification(RedisConnector.Dto.RedisSettingChangeNotificationData data)
        {
        }

        public override void Dispose()
        {
            // Unsubscribes before the base clears its listeners.
            _redisCallbackSubscription.Dispose();
            base.Dispose();
        }
    }
}
