/*
 * Keeps metadata, people, organisation units and the last changeset as lazily loaded values read
 * from the storage pool's reader, so repeated reads are served from memory. The On...Changed
 * methods compare incoming data with what is cached and reset a value only when it differs, so the
 * next read loads it again from storage. Metadata and people changes are also passed on to an
 * optional listener attached through SetListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The intention of this class is to reduce number of roundtrips between transport and storage components
    /// when FederationServer is used as a transport component.
    /// If storage is not changed CacheStorage uses cached values otherwise new data is loaded from storage component
    /// </summary>
    internal class CacheStorage : ICacheStorage
    {
        private readonly ResettableLazy<INMetadata> _metadata;
        private readonly ResettableLazy<IReadOnlyDictionary<int, INPerson>> _people;
        private readonly ResettableLazy<IReadOnlyDictionary<int, INOrganisationUnit>> _organisationUnits;
        private readonly ResettableLazy<INChangeset> _lastChangeset;

        private IMetadataChangedListener _metadataChangedListener;
        private IPeopleChangedListener _peopleChangedListener;

        public CacheStorage(IServerStoragePool serverStoragePool)
        {
            _metadata =
                new ResettableLazy<INMetadata>(() => serverStoragePool.Reader.LoadMetadata());
            // People and units are keyed by Id, and ToDictionary throws if two loaded entries
            // share an Id when the loader runs.
            _people = new ResettableLazy<IReadOnlyDictionary<int, INPerson>>(() =>
                serverStoragePool.Reader.LoadPeople().ToDictionary(x => x.Id, x => (INPerson)x));
            _organisationUnits = new ResettableLazy<IReadOnlyDictionary<int, INOrganisationUnit>>(() =>
                serverStoragePool.Reader.LoadOrganisationUnits().ToDictionary(x => x.Id, x => (INOrganisationUnit)x));
            _lastChangeset = new ResettableLazy<INChangeset>(() => serverStoragePool.Reader.GetLastChangeset());
        }

        public INMetadata Metadata => _metadata.Value;
        public IReadOnlyDictionary<int, INPerson> People => _people.Value;
        public IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits => _organisationUnits.Value;

        public INChangeset LastChangeset => _lastChangeset.Value;

        public void OnMetadataChanged(INMetadata metadata)
        {
            OnMetadataVersionChanged(metadata.Version);
        }

        protected void OnMetadataVersionChanged(long version)
        {
            // IsValueCreated is checked first so an unread cache is not loaded just to compare
            // versions. Example: cached version 7 with incoming 7 returns early, while incoming 8
            // resets and the listener receives the metadata read again through Metadata.
            if (_metadata.IsValueCreated && _metadata.Value?.Version == version) return;

            _metadata.Reset();
            _metadataChangedListener?.OnMetadataChanged(Metadata);
        }

        public void OnPeopleChanged(IEnumerable<INPerson> people)
        {
            // Materialised once because the sequence is enumerated twice, by the All check and
            // when passed to the listener.
            var peopleArray = people.ToList();
            // Skips only when every incoming person already exists in the cache with an equal
            // value, so empty input is skipped once people are cached. Before the first read
            // nothing is cached, so the call resets and notifies.
            if (_people.IsValueCreated && _people.Value != null &&
                peopleArray.All(person => _people.Value.ContainsKey(person.Id) && _people.Value[person.Id].Equals(person))) return;

            _people.Reset();
            _peopleChangedListener?.OnPeopleChanged(peopleArray);
        }

        public void OnOrganisationUnitsChanged(IEnumerable<INOrganisationUnit> orgUnits)
        {
            if (_organisationUnits.IsValueCreated && _organisationUnits.Value != null &&
                orgUnits.All(orgUnit =>
                    _organisationUnits.Value.ContainsKey(orgUnit.Id) && _organisationUnits.Value[orgUnit.Id].Equals(orgUnit))) return;

            // Unlike metadata and people, unit changes notify no listener, and the reset only
            // forces a reload on the next read.
            _organisationUnits.Reset();
        }

        public void OnLastChangesetChanged(INChangeset changeset)
        {
            // Equality uses the changeset's own Equals, and a null cached value never matches, so
            // it resets.
            if (_lastChangeset.IsValueCreated && _lastChangeset.Value?.Equals(changeset) == true) return;

            _lastChangeset.Reset();
        }

        public void SetListener(IMetadataChangedListener listener)
        {
            _metadataChangedListener = listener;
        }

        public void SetListener(IPeopleChangedListener listener)
        {
            _peopleChangedListener = listener;
        }

        /// <summary>
        /// Only detaches listeners, so cached values stay readable after disposal.
        /// </summary>
        public void Dispose()
        {
            _metadataChangedListener = null;
            _peopleChangedListener = null;
        }
    }
}
