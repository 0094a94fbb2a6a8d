/*
 * Stages edits to organisation units and people over a read-only snapshot of stored records. Reads
 * look at staged records first and fall back to stored ones. A change request clones a stored
 * record once and keeps the clone, so every later request for that id returns the same editable
 * object; new records are staged only if their id is not stored. GetChangedOrgUnits and
 * GetChangedPeople then report old and new versions, and FindPathToOrgUnit walks the parent chain
 * through staged values.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    public class OrgStructureBuilder
    {
        private readonly IReadOnlyDictionary<int, INOrganisationUnit> _storedOrgUnits;
        private readonly IReadOnlyDictionary<int, INPerson> _storedPeople;
        private readonly Dictionary<int, DOrganisationUnit> _changedOrgUnits = new Dictionary<int, DOrganisationUnit>();
        /// <summary>
        /// Each staged person is paired with an optional hash, which is carried through to
        /// GetChangedPeople.
        /// </summary>
        private readonly Dictionary<int, (DPerson, string)> _changedPeople = new Dictionary<int, (DPerson, string)>();

        public OrgStructureBuilder(
            IReadOnlyDictionary<int, INOrganisationUnit> storedOrgUnits,
            IReadOnlyDictionary<int, INPerson> storedPeople)
        {
            _storedOrgUnits = storedOrgUnits;
            _storedPeople = storedPeople;
        }

        /// <summary>
        /// Returns the staged version when one exists, otherwise the stored one; edits must go
        /// through RequestOrgUnitChanging to be tracked.
        /// </summary>
        public INOrganisationUnit GetOrgUnit(int id)
        {
            if (_changedOrgUnits.TryGetValue(id, out var founded))
                return founded;
            if (!_storedOrgUnits.TryGetValue(id, out var orgUnit))
                throw new PilotServerException($"OrgUnit with Id = {id} not found");
            return orgUnit;
        }

        public DOrganisationUnit RequestOrgUnitChanging(int id)
        {
            // A second request for the same id returns the already-staged object, so edits
            // accumulate on one clone.
            if (_changedOrgUnits.TryGetValue(id, out var founded))
                return founded;
            if (!_storedOrgUnits.TryGetValue(id, out var orgUnit))
                throw new PilotServerException($"OrgUnit with Id = {id} not found");
            var cloned = ((IClonableTo<DOrganisationUnit>)orgUnit).Clone();
            _changedOrgUnits[id] = cloned;
            return cloned;
        }

        public void AddOrgUnit(DOrganisationUnit orgUnit)
        {
            // Only stored ids are checked; adding again with the same new id replaces the earlier
            // staged unit.
            if (_storedOrgUnits.ContainsKey(orgUnit.Id))
                throw new PilotServerException($"OrgUnit with Id = {orgUnit.Id} already exists");
            _changedOrgUnits[orgUnit.Id] = orgUnit;
        }

        public IEnumerable<INOrganisationUnit> EnumerateOrgUnits()
        {
            // Staged units come first, then stored units whose id is not staged; Union also drops
            // items that compare equal.
            return _changedOrgUnits.Values
                .Union(_storedOrgUnits.Values.Where(x => !_changedOrgUnits.ContainsKey(x.Id)));
        }

        public IEnumerable<INPerson> EnumeratePeople()
        {
            return _changedPeople.Values.Select(x => x.Item1)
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
            if (_changedPeople.TryGetValue(id, out var founded))
            {
                person = founded.Item1;
                return true;
            }

            return _storedPeople.TryGetValue(id, out person);
        }

        public DPerson RequestPersonChanging(int id, string? hash = null)
        {
            // When the person is already staged, the hash argument is ignored and the first
            // recorded hash stays.
            if (_changedPeople.TryGetValue(id, out var founded))
                return founded.Item1;
            if (!_storedPeople.TryGetValue(id, out var person))
                throw new PilotServerException($"Person with Id = {id} not found");
            var cloned = ((IClonableTo<DPerson>)person).Clone();
            _changedPeople[id] = (cloned, hash);
            return cloned;
        }

        public void AddPerson(DPerson person, string? hash = null)
        {
            if (_storedPeople.ContainsKey(person.Id))
                throw new PilotServerException($"Person with Id = {person.Id} already exists");
            _changedPeople[person.Id] = (person, hash);
        }

        public IReadOnlyList<(INOrganisationUnit, INOrganisationUnit)> GetChangedOrgUnits()
        {
            var result = new List<(INOrganisationUnit, INOrganisationUnit)>();
            foreach (var changedOrgUnit in _changedOrgUnits.Values)
            {
                // A staged unit is reported when there is no stored unit with its id, with null as
                // the old value, or when it differs by Equals from the stored one; an untouched
                // clone is skipped.
                if (!_storedOrgUnits.TryGetValue(changedOrgUnit.Id, out var oldOrgUnit) ||
                    !oldOrgUnit.Equals(changedOrgUnit))
                {
                    result.Add((oldOrgUnit, changedOrgUnit));
                }
            }

            return result;
        }

        public IReadOnlyDictionary<int, (INPerson, DPerson, string)> GetChangedPeople()
        {
            var result = new Dictionary<int, (INPerson, DPerson, string)>();
            foreach (var personBuilder in _changedPeople)
            {
                // Unlike org units, every staged person is reported even when unchanged; oldPerson
                // is null for added people.
                _storedPeople.TryGetValue(personBuilder.Key, out var oldPerson);
                result.Add(personBuilder.Key, (oldPerson, personBuilder.Value.Item1, personBuilder.Value.Item2));
            }

            return result;
        }

        public ISet<int> FindPathToOrgUnit(int posId)
        {
            var resultSet = new HashSet<int>();
            var orgUnit = GetOrgUnit(posId);
            // Follows ParentId until -1 marks the root, reading each parent through GetOrgUnit so
            // staged moves count and a missing parent throws. For example unit 5 whose parent 3
            // has parent -1 gives {5, 3}.
            for (INOrganisationUnit? ou = orgUnit; ou != null;
                ou = ou.ParentId != -1 ? GetOrgUnit(ou.ParentId) : null)
            {
                // A repeated id means the parent links form a cycle, which would otherwise loop
                // forever.
                if (!resultSet.Add(ou.Id))
                    throw new PilotServerException($"Found recursion in org unit tree with ID = {ou.Id}");
            }

            return resultSet;
        }
    }
}
