/*
 * Keeps two maps keyed by ids from the old system: people, each stored with the old login, and
 * organisation units. Lookups by login, new id or object scan the maps linearly. The anonymous
 * person and the anonymous position are added under the largest existing key plus one. They must
 * therefore be added after the real entries, and before their getters are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Cache
{
    class OrganozationUnitsCache
    {
        /// <summary>
        /// Placeholder keys for the anonymous entries, kept until AddAnonymousPerson and
        /// AddPositionForAnonymousPerson replace them with real keys.
        /// </summary>
        private int _noNamePersonPgsId = -2;
        private int _noNameOrganizationUnitPgsId = -3;
        private readonly Dictionary<int, Tuple<string, DPerson>> _people = new Dictionary<int, Tuple<string, DPerson>>();
        private readonly Dictionary<int, DOrganisationUnit> _orgUnits = new Dictionary<int, DOrganisationUnit>();
        public bool AddPerson(int pgsId, string pgsLogin, DPerson person)
        {
            if (_people.ContainsKey(pgsId))
            {
                return false;
            }
            _people[pgsId] = new Tuple<string, DPerson>(pgsLogin, person);
            return true;
        }

        public DPerson GetPerson(string pgsLogin)
        {
            // SingleOrDefault throws InvalidOperationException if two people share a login, and
            // the method returns null when none matches.
            return _people.SingleOrDefault(p => p.Value.Item1 == pgsLogin).Value?.Item2;
        }
        /// <summary>
        /// Получение пользователя по номеру, присвоенному ему новой системой
        /// </summary>
        /// <param name="newId"></param>
        /// <returns></returns>
        public DPerson GetPerson(int newId)
        {
            return _people.SingleOrDefault(p => p.Value.Item2.Id == newId).Value?.Item2;
        }

        public IEnumerable<DPerson> GetPeople()
        {
            return _people.Select(t => t.Value.Item2);
        }
        /// <summary>
        /// Номер пользователя, присвоенный ему новой системой, по логину в старой системе
        /// </summary>
        /// <param name="pgsLogin"></param>
        /// <returns></returns>
        public int GetPersonNewId(string pgsLogin)
        {
            // Returns -1 when the login is unknown.
            return _people.SingleOrDefault(p => p.Value.Item1 == pgsLogin).Value?.Item2.Id ?? -1;
        }

        public int GetPersonPgsId(DPerson person)
        {
            // Returns 0, the default key, when the person is not stored.
            return _people.SingleOrDefault(p => p.Value.Item2 == person).Key;
        }

        /// <summary>
        /// Example: with people keyed 5 and 9, the anonymous person goes to key 10 under its own
        /// Login; a second call finds that key and returns false. With no people yet, Max throws
        /// InvalidOperationException.
        /// </summary>
        public bool AddAnonymousPerson(DPerson person)
        {
            if (_people.ContainsKey(_noNamePersonPgsId))
            {
                return false;
            }

            _noNamePersonPgsId = _people.Keys.Max() + 1;
            _people[_noNamePersonPgsId] = new Tuple<string, DPerson>(person.Login, person);
            return true;
        }

        public DPerson GetAnonymousPerson()
        {
            // Until AddAnonymousPerson succeeds, the key is the -2 placeholder, so the indexer
            // throws KeyNotFoundException unless a person was stored under -2.
            return _people[_noNamePersonPgsId].Item2;
        }

        public void AddOrganizationUnit(int oldId, DOrganisationUnit department)
        {
            if (!_orgUnits.ContainsKey(oldId))
            {
                _orgUnits.Add(oldId, department);
            }
        }

        public DOrganisationUnit GetOrganizationUnit(int pgsId)
        {
            return _orgUnits.SingleOrDefault(p => p.Key == pgsId).Value;
        }

        public DOrganisationUnit GetOrganizationUnitByNewId(int id)
        {
            return _orgUnits.SingleOrDefault(p => p.Value.Id == id).Value;
        }

        public int GetOrganizationUnitPgsId(DOrganisationUnit value)
        {
            return _orgUnits.SingleOrDefault(p => p.Value == value).Key;
        }

        public IEnumerable<DOrganisationUnit> GetOrganizationUnits()
        {
            return _orgUnits.Values;
        }

        public int GetLastOrganizationUnitPgsId()
        {
            return _orgUnits.Keys.Max();
        }

        public int GetMaxPersonId()
        {
            // Max throws on an empty map, as do GetMaxOrgUnitId and GetLastOrganizationUnitPgsId.
            return _people.Max(p => p.Value.Item2.Id);
        }

        public int GetMaxOrgUnitId()
        {
            return _orgUnits.Max(p => p.Value.Id);
        }

        /// <summary>
        /// Follows the anonymous-person scheme over organisation-unit keys, and returns silently
        /// once the position has been added.
        /// </summary>
        public void AddPositionForAnonymousPerson(DOrganisationUnit position)
        {
            if (_orgUnits.ContainsKey(_noNameOrganizationUnitPgsId))
            {
                return;
            }

            _noNameOrganizationUnitPgsId = GetLastOrganizationUnitPgsId() + 1;
            AddOrganizationUnit(_noNameOrganizationUnitPgsId, position);
        }

        public DOrganisationUnit GetAnonymousPosition()
        {
            return GetOrganizationUnit(_noNameOrganizationUnitPgsId);
        }

        public int GetFirstAdminId()
        {
            var entry = _people.FirstOrDefault(p => p.Value.Item2.IsAdmin);
            return entry.Value?.Item2?.Id ?? -1;
        }

        public int GetFirstPersonId()
        {
            // Takes the first entry in the dictionary's enumeration order, not the lowest id, and
            // returns -1 when empty.
            return _people.Count > 0 ? _people.First().Value.Item2.Id : -1;
        }
    }
}
