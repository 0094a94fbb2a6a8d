/*
 * Provides a working copy over stored org units and people. Lookups check the changed entries
 * first and fall back to the stored read-only dictionaries, which this class never modifies.
 * RequestOrgUnitChanging and RequestPersonChanging clone a stored item the first time and return
 * that same clone afterwards, so edits build up on one object. AddOrgUnit and AddPerson place new
 * items in the changed set. GetChangedOrgUnits and GetChangedPeople then report old and new pairs.
 * FindPathToOrgUnit walks parent links through the same lookup, so it sees pending changes.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class OrgStructureBuilder
    {
        /// <summary>
        /// Keyed by unit Id. Holds clones of stored units and newly added units.
        /// </summary>
        private readonly Dictionary<int, DOrganisationUnit> _changedOrgUnits = new Dictionary<int, DOrganisationUnit>();
        /// <summary>
        /// Each entry holds a person together with the optional hash given when the entry was first
        /// created.
        /// </summary>
        private readonly Dictionary<int, (DPerson person, string hash)> _changedPeople = new Dictionary<int, (DPerson person, string hash)>();
        private readonly IReadOnlyDictionary<int, INOrganisationUnit> _storedOrgUnits;
        private readonly IReadOnlyDictionary<int, INPerson> _storedPeople;

        public OrgStructureBuilder(IReadOnlyDictionary<int, INOrganisationUnit> storedOrgUnits, IReadOnlyDictionary<int, INPerson> storedPeople)
        {
            _storedOrgUnits = storedOrgUnits;
            _storedPeople = storedPeople;
        }

        public INOrganisationUnit GetOrgUnit(int id)
        {
            // A pending change takes precedence over the stored version.
            if (_changedOrgUnits.TryGetValue(id, out var orgUnit))
                return orgUnit;

            if (!_storedOrgUnits.TryGetValue(id, out var storedOrgUnit))
                throw new PilotServerException($"OrgUnit with Id = {id} not found");

            return storedOrgUnit;
        }

        public DOrganisationUnit RequestOrgUnitChanging(int id)
        {
            // A repeated request returns the existing clone, so edits made through earlier calls
            // are kept.
            if (_changedOrgUnits.TryGetValue(id, out var orgUnit))
                return orgUnit;

            if (!_storedOrgUnits.TryGetValue(id, out var storedOrgUnit))
                throw new PilotServerException($"OrgUnit with Id = {id} not found");

            // Cloning keeps the stored instance unchanged. The clone is stored in _changedOrgUnits
            // under the same id.
            var clone = storedOrgUnit.Clone();
            _changedOrgUnits[id] = clone;
            return clone;
        }

        public void AddOrgUnit(DOrganisationUnit orgUnit)
        {
            // Only stored ids are rejected. Adding an id that is already in the changed set
            // silently replaces that entry.
            if (_storedOrgUnits.ContainsKey(orgUnit.Id))
                throw new PilotServerException($"OrgUnit with Id = {orgUnit.Id} already exists");

            _changedOrgUnits[orgUnit.Id] = orgUnit;
        }

        public IEnumerable<INOrganisationUnit> EnumerateOrgUnits()
        {
            // Changed units come first, followed by stored units whose id has no pending change,
            // so each id appears once.
            return _changedOrgUnits.Values
                .Union(_storedOrgUnits.Values.Where(x => !_changedOrgUnits.ContainsKey(x.Id)));
        }

        public IEnumerable<INPerson> EnumeratePeople()
        {
            return _changedPeople.Values.Select(x => x.person)
                .Union(_storedPeople.Values.Where(x => !_changedPeople.ContainsKey(x.Id)));
        }

        public INPerson GetPerson(int id)
        {
            if (!TryGetPerson(id, out var person))
                throw new PilotServerException($"Person with Id = {id} not found");

            return person;
        }

        public bool TryGetPerson(int id, out INPerson person)
        {
            if (_changedPeople.TryGetValue(id, out var tuple))
            {
                person = tuple.person;
                return true;
            }

            // Falls back to the stored people. When neither dictionary has the id, the method
            // returns false and person is null.
            return _storedPeople.TryGetValue(id, out person);
        }

        public DPerson RequestPersonChanging(int id, string hash = null)
        {
            // When the person already has a pending entry, the hash argument is ignored and the
            // earlier hash stays.
            if (_changedPeople.TryGetValue(id, out var tuple))
                return tuple.person;

            if (!_storedPeople.TryGetValue(id, out var storedPerson))
                throw new PilotServerException($"Person with Id = {id} not found");

            var clone = storedPerson.Clone();
            _changedPeople[id] = (clone, hash);
            return clone;
        }

        public void AddPerson(DPerson person, string hash = null)
        {
            if (_storedPeople.ContainsKey(person.Id))
                throw new PilotServerException($"Person with Id = {person.Id} already exists");

            // An earlier added entry with the same id is replaced, together with its hash.
            _changedPeople[person.Id] = (person, hash);
        }

        public IReadOnlyList<(INOrganisationUnit Old, INOrganisationUnit New)> GetChangedOrgUnits()
        {
            var changed = new List<(INOrganisationUnit, INOrganisationUnit)>();
            foreach (var changedOrgUnit in _changedOrgUnits.Values)
            {
                // Units that were cloned but are still equal to their stored version are skipped.
                // For added units, Old is null.
                if (_storedOrgUnits.TryGetValue(changedOrgUnit.Id, out var saved) && saved.Equals(changedOrgUnit))
                    continue;

                // For a newly added unit, TryGetValue fails, so saved is null and becomes Old.
                changed.Add((saved, changedOrgUnit));
            }
            return changed;
        }

        /// <summary>
        /// Unlike GetChangedOrgUnits, no equality filter is applied. Every requested or added
        /// person is returned, with Old null for new ones.
        /// </summary>
        public IReadOnlyDictionary<int, (INPerson Old, DPerson Person, string PasswordHash)> GetChangedPeople()
        {
            var changed = new Dictionary<int, (INPerson, DPerson, string)>();
            foreach (var changedPerson in _changedPeople)
            {
                // The boolean result is ignored. saved stays null for people added through
                // AddPerson.
                _storedPeople.TryGetValue(changedPerson.Key, out var saved);
                changed.Add(changedPerson.Key, (saved, changedPerson.Value.person, changedPerson.Value.hash));
            }
            return changed;
        }

        /// <summary>
        /// Collects the ids from posId up to the root, which is the unit whose ParentId is -1. For
        /// example, with unit 7 under 3 and 3 at the root, the result is {7, 3}. A loop such as
        /// 7→3→7 throws when 7 is added a second time, and a missing parent throws from GetOrgUnit.
        /// </summary>
        public ISet<int> FindPathToOrgUnit(int posId)
        {
            var path = new HashSet<int>();
            var current = GetOrgUnit(posId);
            while (current != null)
            {
                if (!path.Add(current.Id))
                    throw new PilotServerException($"Found recursion in org unit tree with ID = {current.Id}");

                current = current.ParentId == -1 ? null : GetOrgUnit(current.ParentId);
            }
            return path;
        }
    }
}
