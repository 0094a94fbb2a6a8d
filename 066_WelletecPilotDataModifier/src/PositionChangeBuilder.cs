/*
 * Collects the vice-person lists of a position into one DOrganisationUnitUpdateInfo through
 * chained setters that return the builder.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    internal class PositionChangeBuilder : IPositionChangeBuilder, IPositionUpdateInfo
    {
        private readonly DOrganisationUnitUpdateInfo _updateInfo;

        public PositionChangeBuilder()
        {
            _updateInfo = new DOrganisationUnitUpdateInfo();
        }

        /// <summary>
        /// Each setter replaces its whole list instead of adding to it, so calling it twice keeps
        /// only the second set of ids, and an empty sequence clears the list.
        /// </summary>
        public IPositionChangeBuilder SetPermanentVicePeople(IEnumerable<int> personIds)
        {
            _updateInfo.PermanentVicePersons.Clear();
            _updateInfo.PermanentVicePersons.AddRange(personIds);
            return this;
        }

        public IPositionChangeBuilder SetVicePeople(IEnumerable<int> personIds)
        {
            _updateInfo.VicePersons.Clear();
            _updateInfo.VicePersons.AddRange(personIds);
            return this;
        }

        public DOrganisationUnitUpdateInfo GetPositionUpdateInfo()
        {
            return _updateInfo;
        }
    }
}
