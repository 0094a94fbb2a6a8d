/*
 * Lookup helpers over the people, org-unit and type dictionaries of IModifierBackend and
 * IDatabaseBackend. Most lookups give shared Null objects (MType.Null, DPerson.Null,
 * DOrganisationUnit.Null) for missing ids. GetMainPersonOnPosition and GetPersonOnPosition return
 * null when nobody is found, so callers must check each method's case. Positions are org units
 * whose Person field names the main holder and whose VicePersons list the deputies.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class BackendExtensions
    {
        public static INType GetType(this IModifierBackend backend, string name)
        {
            // Name matching ignores case and skips deleted types; when several match, the first in
            // the dictionary's enumeration order wins.
            return backend.GetTypes().Values
                .FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase) && !x.IsDeleted) ?? MType.Null;
        }

        public static INType GetType(this IModifierBackend backend, int id)
        {
            var types = backend.GetTypes();
            return types.TryGetValue(id, out var type) ? type : MType.Null;
        }

        public static INPerson GetPerson(this IModifierBackend backend, int personId)
        {
            var people = backend.GetPeople();
            return people.TryGetValue(personId, out var person) ? person : DPerson.Null;
        }

        public static INPerson GetPerson(this IDatabaseBackend backend, int personId)
        {
            var people = backend.GetPeople();
            return people.TryGetValue(personId, out var person) ? person : DPerson.Null;
        }

        public static INOrganisationUnit GetOrganisationUnit(this IDatabaseBackend backend, int orgUnitId)
        {
            var units = backend.GetOrganisationUnits();
            return units.TryGetValue(orgUnitId, out var unit) ? unit : DOrganisationUnit.Null;
        }

        public static INOrganisationUnit GetOrganisationUnit(this IModifierBackend backend, int orgUnitId)
        {
            var units = backend.GetOrganisationUnits();
            return units.TryGetValue(orgUnitId, out var unit) ? unit : DOrganisationUnit.Null;
        }

        public static INPerson GetPersonOnPosition(this IModifierBackend backend, int positionId)
        {
            // Returns the active main holder if there is one, otherwise the first active deputy,
            // otherwise null.
            return backend.GetPeopleOnPosition(positionId).FirstOrDefault();
        }

        public static INPerson GetMainPersonOnPosition(this IModifierBackend backend, int positionId)
        {
            var units = backend.GetOrganisationUnits();
            var people = backend.GetPeople();
            // Unlike GetPeopleOnPosition, this does not filter out inactive people, and an unknown
            // position or person gives null.
            return units.TryGetValue(positionId, out var unit) && people.TryGetValue(unit.Person, out var person)
                ? person
                : null;
        }

        public static INPerson GetMainPersonOnPosition(this IDatabaseBackend backend, int positionId)
        {
            var units = backend.GetOrganisationUnits();
            var people = backend.GetPeople();
            return units.TryGetValue(positionId, out var unit) && people.TryGetValue(unit.Person, out var person)
                ? person
                : null;
        }

        public static IDatabaseBackend AsDatabaseBackend(this IModifierBackend backend)
        {
            // Yields null when the backend does not also implement IDatabaseBackend.
            return backend as IDatabaseBackend;
        }

        public static IEnumerable<INPerson> GetPeopleOnPosition(this IModifierBackend backend, int positionId)
        {
            // As an iterator, this body and these dictionary reads run only when enumeration
            // starts, not at the call.
            var orgUnits = backend.GetOrganisationUnits();
            var people = backend.GetPeople();

            if (!orgUnits.TryGetValue(positionId, out var position))
                yield break;

            // A Person value of -1 marks a position with no main holder; the main holder, if
            // active, is yielded before any active deputies in list order.
            if (position.Person != -1)
            {
                if (people.TryGetValue(position.Person, out var person) && !person.IsInactive)
                    yield return person;
            }

            foreach (var vicePerson in position.VicePersons)
            {
                if (people.TryGetValue(vicePerson, out var person) && !person.IsInactive)
                    yield return person;
            }
        }
    }
}
