/*
 * Keeps a map from position unit id to the person holding it, built from stored unit and person
 * dictionaries under one lock. The full Update stores the data and rebuilds the map. The
 * single-item Updates patch entries using only that stored data, so SetCurrentData or a full
 * Update must come first for patches to find anything. Every change sets a flag, and
 * GetPeopleByPositions clears it when it hands out a copy.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Which person holds each position: a position unit maps to the person its Person field
    /// names, when that person is known. Update(orgUnits, people) rebuilds the map; the single
    /// Update calls patch it against the data given last to SetCurrentData (or to the full
    /// Update). HasChanges tells whether the map changed since GetPeopleByPositions was last read.
    /// </summary>
    public class PeopleByPositionsCache : IPeopleByPositionsCache
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Holds only positions that have a known holder; a position with none has no key rather
        /// than a null value.
        /// </summary>
        private Dictionary<int, INPerson> _peopleByPositions = new Dictionary<int, INPerson>();
        private IReadOnlyDictionary<int, INOrganisationUnit> _organisationUnits = new Dictionary<int, INOrganisationUnit>();
        private IReadOnlyDictionary<int, INPerson> _people = new Dictionary<int, INPerson>();
        private bool _hasChanges;

        public bool HasChanges
        {
            get
            {
                lock (_lock)
                    return _hasChanges;
            }
        }

        public IReadOnlyDictionary<int, INPerson> GetPeopleByPositions()
        {
            lock (_lock)
            {
                // Clearing here means HasChanges reports changes since the last read, not since
                // creation.
                _hasChanges = false;
                // Returns a copy, so the caller can read it outside the lock while later patches
                // edit the live map.
                return new Dictionary<int, INPerson>(_peopleByPositions);
            }
        }

        public void Update(IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, IReadOnlyDictionary<int, INPerson> people)
        {
            lock (_lock)
            {
                SetCurrentDataCore(orgUnits, people);
                var map = new Dictionary<int, INPerson>();
                foreach (var orgUnit in _organisationUnits.Values)
                {
                    var person = FindHolder(orgUnit);
                    if (person != null)
                        map[orgUnit.Id] = person;
                }

                _peopleByPositions = map;
                _hasChanges = true;
            }
        }

        public void Update(INPerson person)
        {
            if (person == null)
                return;
            lock (_lock)
            {
                foreach (var orgUnit in _organisationUnits.Values)
                {
                    // Only the Id of the given person is used; the holder comes from the stored
                    // people, so if that dictionary lacks the person, every position naming it
                    // loses its entry.
                    if (orgUnit.Person == person.Id)
                        Set(orgUnit.Id, FindHolder(orgUnit));
                }
            }
        }

        public void Update(INOrganisationUnit orgUnit)
        {
            if (orgUnit == null)
                return;
            lock (_lock)
            {
                // A unit already in the stored data is judged by its stored copy, not by the
                // fields of the one passed in.
                var current = _organisationUnits.TryGetValue(orgUnit.Id, out var known) ? known : orgUnit;
                Set(orgUnit.Id, FindHolder(current));
            }
        }

        public void SetCurrentData(IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IReadOnlyDictionary<int, INPerson> people)
        {
            lock (_lock)
                SetCurrentDataCore(organisationUnits, people);
        }

        private void SetCurrentDataCore(IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IReadOnlyDictionary<int, INPerson> people)
        {
            _organisationUnits = organisationUnits ?? new Dictionary<int, INOrganisationUnit>();
            _people = people ?? new Dictionary<int, INPerson>();
        }

        private INPerson FindHolder(INOrganisationUnit orgUnit)
        {
            // Example: unit 7, a Position whose Person is 42, maps to person 42 if the stored
            // people hold key 42; once unit 7 is deleted, this check yields null and Set removes
            // key 7.
            if (orgUnit.IsDeleted || orgUnit.Kind != OrgUnitKind.Position)
                return null;
            return _people.TryGetValue(orgUnit.Person, out var person) ? person : null;
        }

        private void Set(int positionId, INPerson person)
        {
            _peopleByPositions.TryGetValue(positionId, out var old);
            // Compares by reference: the same instance leaves the flag alone, while a new instance
            // with equal data still counts as a change. A null against a missing key is also no
            // change.
            if (ReferenceEquals(old, person))
                return;
            if (person == null)
                _peopleByPositions.Remove(positionId);
            else
                _peopleByPositions[positionId] = person;
            _hasChanges = true;
        }
    }
}
