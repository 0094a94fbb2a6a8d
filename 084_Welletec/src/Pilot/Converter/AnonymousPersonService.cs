/*
 * Creates a placeholder person with a matching position, once, and registers both in the
 * organisation unit cache. The first GetAnonymousPerson call builds the person and position with
 * ids one above the cache's current maxima. It links them to each other and attaches the position
 * to the department looked up from the root unit's first child. Later calls return the same
 * person. SetRootDepartment must be called first.
 */
using System.Linq;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter
{
    internal class AnonymousPersonService : IAnonymousPersonService
    {
        private readonly OrganozationUnitsCache _cache;
        private DOrganisationUnit _rootOrganisationUnit;
        private DPerson _anonymousPerson;
        private DOrganisationUnit _anonymousPosition;
        private DOrganisationUnit _rootDepartment;

        public AnonymousPersonService(OrganozationUnitsCache cache)
        {
            _cache = cache;
        }

        public void SetRootDepartment(DOrganisationUnit rootOrganisationUnit)
        {
            _rootOrganisationUnit = rootOrganisationUnit;
        }

        public DPerson GetAnonymousPerson()
        {
            if (_anonymousPerson != null)
                return _anonymousPerson;
            _anonymousPerson = CreateAnonymousPerson();
            _anonymousPosition = CreatePositionForAnonymousPerson();
            LinkAnonymousPersonPosition();
            return _anonymousPerson;
        }

        private void LinkAnonymousPersonPosition()
        {
            // First throws if the root unit has no children.
            var firstDepartment = _rootOrganisationUnit.Children.First();
            _rootDepartment = _cache.GetOrganizationUnitByNewId(firstDepartment);
            _anonymousPerson.Positions.Add(_anonymousPosition.Id);
            _anonymousPosition.Person = _anonymousPerson.Id;
            _rootDepartment.Children.Add(_anonymousPosition.Id);
        }

        private DOrganisationUnit CreatePositionForAnonymousPerson()
        {
            // Example: with a maximum org unit id of 120, the new position gets id 121.
            var newOrgUnitId = _cache.GetMaxOrgUnitId();
            var anonymousPosition = new DOrganisationUnit
            {
                Id = ++newOrgUnitId,
                Title = "Position for anonymous person",
                Kind = OrgUnitKind.Position
            };
            _cache.AddPositionForAnonymousPerson(anonymousPosition);
            return anonymousPosition;
        }

        private DPerson CreateAnonymousPerson()
        {
            // Uses the same scheme as positions, taking the maximum person id plus one. The login
            // is a random eight-character string.
            var maxPersonId = _cache.GetMaxPersonId();
            var person = new DPerson
            {
                DisplayName = "Anonymous person",
                Login = StringExtensions.RandomString(8),
                Id = ++maxPersonId,
                Sid = "", 
                IsAdmin = false 
            };
            _cache.AddAnonymousPerson(person);
            return person;
        }
    }
}
