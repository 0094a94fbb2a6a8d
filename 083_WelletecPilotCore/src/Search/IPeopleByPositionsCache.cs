/*
 * Cache of people keyed by int position, built from org units and people. It updates in bulk or
 * per person or org unit, reports pending changes, and takes current data through SetCurrentData.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IPeopleByPositionsCache
    {
        IReadOnlyDictionary<int, INPerson> GetPeopleByPositions();
        void Update(IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, IReadOnlyDictionary<int, INPerson> people);
        void Update(INPerson person);
        void Update(INOrganisationUnit orgUnit);
        bool HasChanges { get; }
        void SetCurrentData(IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IReadOnlyDictionary<int, INPerson> people);
    }
}
