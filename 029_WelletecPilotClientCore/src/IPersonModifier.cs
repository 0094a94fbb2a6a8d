/*
 * Declares chainable builders for person changes (inactive flag, comment, email) and position
 * changes (vice people), grouped under a modifier whose Apply submits them, plus interfaces that
 * expose the resulting update records.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public interface IPersonChangeBuilder
    {
        IPersonChangeBuilder SetInactive(bool isInactive);
        IPersonChangeBuilder SetComment(string comment);
        IPersonChangeBuilder SetEmail(string email);
    }

    public interface IPersonModifier
    {
        IPersonChangeBuilder ChangePerson();
        IPositionChangeBuilder ChangePosition();
        void Apply();
    }

    public interface IPersonUpdateInfo
    {
        DPersonUpdateInfo GetPersonUpdateInfo();
    }

    public interface IPositionUpdateInfo
    {
        DOrganisationUnitUpdateInfo GetPositionUpdateInfo();
    }

    public interface IPositionChangeBuilder
    {
        /// <summary>
        /// Takes person ids, the same int keys used by IBackend.GetPeople.
        /// </summary>
        IPositionChangeBuilder SetVicePeople(IEnumerable<int> personIds);
    }
}
