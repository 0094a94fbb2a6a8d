/*
 * Declares backend reads of types, people, organisation units, objects and settings, and writes of
 * object, person, organisation unit and settings changes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.ClientCore
{
    public interface IBackend
    {
        IDictionary<int, INType> GetTypes();

        INPerson CurrentPerson();

        IReadOnlyDictionary<int, INPerson> GetPeople();

        IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits();

        INObject GetObject(Guid id);

        IEnumerable<INObject> GetObjects(IEnumerable<Guid> ids);

        /// <summary>
        /// Takes one object's change list along with the ids of new file bodies.
        /// </summary>
        void Apply(Guid id, IEnumerable<INChange> change, IEnumerable<Guid> newFileBodies);

        void Apply(DPersonUpdateInfo updateInfo);

        void Apply(DOrganisationUnitUpdateInfo updateInfo);
        INSettings GetSettings(bool loadAll);
        void ChangeSettings(INSettingsChange change);
    }
}
